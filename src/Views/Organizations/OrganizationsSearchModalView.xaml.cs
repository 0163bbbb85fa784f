using Ralvavik.Belnetix.ViewModels.Organizations;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Organizations
{
    /// <summary>
    /// Modal de recherche pour la page des organisations.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganizationsSearchModalView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public OrganizationsSearchModalView()
        {
            // Instantiates the modal's XAML controls; later code can rely on their named fields.
            InitializeComponent();
        }
    }
}
