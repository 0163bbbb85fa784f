using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Changes the signed-in user's password.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordView : IXamarinView
    {
        public ChangePasswordView()
        {
            InitializeComponent();
        }
    }
}
