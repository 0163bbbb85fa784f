using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Modal that mails the school codes of an email address.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotSchoolCodeView : IXamarinView
    {
        public ForgotSchoolCodeView()
        {
            InitializeComponent();
        }
    }
}
