using Ralvavik.Belnetix.Controls;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Organizations
{

    /// <summary>
    /// Interface de création de compte rattachés à un tenant existant.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganizationsCreateUserExistingTenantView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public OrganizationsCreateUserExistingTenantView()
        {
            // Builds the XAML-declared controls; nothing may reference named elements before this
            // call completes.
            InitializeComponent();
        }
    }
}
