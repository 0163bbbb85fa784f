using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Carer registration in three steps.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterView : IXamarinView
    {
        public RegisterView()
        {
            InitializeComponent();
        }
    }
}
