/*
 * Creates the page from its XAML, compiled at build time; the constructor has no other work.
 */
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Adds another stored account.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocalAccountView : IXamarinView
    {
        public LocalAccountView()
        {
            InitializeComponent();
        }
    }
}
