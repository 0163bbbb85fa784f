using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Shows the app version and edition.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : IXamarinView
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
