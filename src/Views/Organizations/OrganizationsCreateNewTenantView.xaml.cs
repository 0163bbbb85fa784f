using Ralvavik.Belnetix.Controls;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Organizations
{
    /// <summary>
    /// Interface de création d'un nouveau tenant.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganizationsCreateNewTenantView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public OrganizationsCreateNewTenantView()
        {
            // Loads the compiled XAML layout so named controls are set before use.
            InitializeComponent();
        }
    }
}
