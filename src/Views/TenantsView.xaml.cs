using Abp.Configuration;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Models.Tenants;
using Ralvavik.Belnetix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Liste des organisations de l'utilisateur en cours.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TenantsView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public TenantsView()
        {
            // Builds the controls declared in the XAML; named elements are null until this call
            // returns.
            InitializeComponent();
        }

        /// <summary>
        /// Lors de l'affichage de la ligne.
        /// </summary>
        /// <param name="sender">Objet.</param>
        /// <param name="e">Evenement.</param>
        private void ListView_OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Throws if the binding context is another type; an unset context gives null and the
            // next call throws.
            var viewModel = (TenantsViewModel)BindingContext;
            // Runs for every row scrolled into view and is not awaited, so loads can overlap;
            // other row types arrive as null.
            viewModel.LoadMoreTenantsIfNeedsAsync(e.Item as TenantListModel).SafeFireAndForgetWithErrorTracking();

        }
    }
}
