using Ralvavik.Belnetix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Page de détail d'un utilisateur de l'application.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDetailsView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public UserDetailsView()
        {
            // Creates the controls compiled from the XAML; nothing may touch named elements before
            // it.
            InitializeComponent();
        }
    }
}
