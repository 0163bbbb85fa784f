/*
 * Only builds the page from its XAML, compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : IXamarinView
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
