using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Shown while the user is not a group member.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotGroupMemberView : IXamarinView
    {
        public NotGroupMemberView()
        {
            InitializeComponent();
        }
    }
}
