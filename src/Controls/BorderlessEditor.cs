using Xamarin.Forms;

namespace Ralvavik.Belnetix.Controls
{
    /// <summary>
    /// An Editor drawn without the platform's border (the platform renderer removes it); the
    /// comment boxes pass it to their post command.
    /// </summary>
    public class BorderlessEditor : Editor
    {
    }
}
