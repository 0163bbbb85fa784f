using Ralvavik.Belnetix.ViewModels.Onboarding;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Onboarding
{
    /// <summary>
    /// Page de création du premier utilisateur de la structure.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingFirstAdminView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public OnboardingFirstAdminView()
        {
            // Builds the page from its compiled XAML before any control is touched.
            InitializeComponent();
        }
    }
}
