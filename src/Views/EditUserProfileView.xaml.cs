using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Edits the current user's profile.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditUserProfileView : IXamarinView
    {
        public EditUserProfileView()
        {
            InitializeComponent();
        }
    }
}
