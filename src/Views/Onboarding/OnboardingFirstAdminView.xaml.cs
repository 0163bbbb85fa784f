using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.ViewModels.Onboarding;
using Xamarin.Forms;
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

        /// <summary>
        /// Each setting is one choice: checking an option unchecks the other options of that setting.
        /// </summary>
        private void OnOptionCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            SingleChoiceHelper.Choose(sender, e, new[] { AllowCreateGroup, AllowCreateGroupWithAssessment, RejectCreateGroup }, new[] { AllowDirectAccessWithDomain, AllowAccessWithAssessment, RejectDirectAccess });
        }
    }
}
