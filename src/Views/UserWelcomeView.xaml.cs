using Xamarin.Forms.Xaml;
using Abp.Configuration;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Interface de bienvenue.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserWelcomeView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public UserWelcomeView()
        {
            // Loads the compiled XAML layout; any setup touching its controls has to come after
            // this.
            InitializeComponent();
        }
    }
}
