using Xamarin.Forms;

namespace Ralvavik.Belnetix.Controls
{
    /// <summary>
    /// A block of labelled content in a form.
    /// </summary>
    public class LabelSection : ContentView
    {
    }
}
