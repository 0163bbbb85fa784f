using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// The privacy settings of the user or of one of the user's children.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacySettingsView : IXamarinView
    {
        public PrivacySettingsView()
        {
            InitializeComponent();
        }
    }
}
