using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Shown while the account is not linked to a child or group.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HoldOnView : IXamarinView
    {
        public HoldOnView()
        {
            InitializeComponent();
        }
    }
}
