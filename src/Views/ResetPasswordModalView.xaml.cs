using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Modal that sets a new password.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordModalView : IXamarinView
    {
        public ResetPasswordModalView()
        {
            InitializeComponent();
        }
    }
}
