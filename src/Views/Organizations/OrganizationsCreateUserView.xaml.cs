using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Organizations
{
    /// <summary>
    /// Interface d'accueil de la création et de l'évaluation de la progression des utilisateurs.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganizationsCreateUserView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public OrganizationsCreateUserView()
        {
            // Creates the page's controls from XAML; named fields are null until then.
            InitializeComponent();
        }
    }
}
