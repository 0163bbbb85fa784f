/*
 * Creates the page from its XAML, compiled at build time; no logic of its own lives here.
 */
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// The user's notifications.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsView : IXamarinView
    {
        public NotificationsView()
        {
            InitializeComponent();
        }
    }
}
