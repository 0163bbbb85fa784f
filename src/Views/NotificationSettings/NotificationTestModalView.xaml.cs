using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.NotificationSettings
{
    /// <summary>
    /// Modal permettant de tester les paramètres des notifications.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationTestModalView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public NotificationTestModalView()
        {
            // Builds the modal's controls from XAML compiled at build time.
            InitializeComponent();
        }
    }
}
