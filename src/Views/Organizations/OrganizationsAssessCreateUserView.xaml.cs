using Ralvavik.Belnetix.Controls;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Organizations
{
    /// <summary>
    /// Interface pour sélectionner l'onglet d'un compte organisation.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganizationsAssessCreateUserView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public OrganizationsAssessCreateUserView()
        {
            // Creates the controls declared in XAML; setup referencing them must come after this
            // line.
            InitializeComponent();
        }
    }
}
