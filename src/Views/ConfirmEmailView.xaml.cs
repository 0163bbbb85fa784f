using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Confirms an email address from a link.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmEmailView : IXamarinView
    {
        public ConfirmEmailView()
        {
            InitializeComponent();
        }
    }
}
