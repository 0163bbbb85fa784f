using Ralvavik.Belnetix.ViewModels.NotificationSettings;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.NotificationSettings
{
    /// <summary>
    /// Vue permettant de définir les paramètres de notification.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSettingsView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public NotificationSettingsView()
        {
            // Loads the compiled XAML so that named settings controls exist before any use.
            InitializeComponent();
        }
    }
}
