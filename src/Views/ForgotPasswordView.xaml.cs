using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Modal that mails a password reset link.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordView : IXamarinView
    {
        public ForgotPasswordView()
        {
            InitializeComponent();
        }
    }
}
