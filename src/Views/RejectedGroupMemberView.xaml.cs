using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Shown when a group request was declined.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RejectedGroupMemberView : IXamarinView
    {
        public RejectedGroupMemberView()
        {
            InitializeComponent();
        }
    }
}
