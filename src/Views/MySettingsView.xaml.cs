/*
 * Builds the page from its compiled XAML; all of its content is defined there, not here.
 */
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Settings menu.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MySettingsView : IXamarinView
    {
        public MySettingsView()
        {
            InitializeComponent();
        }
    }
}
