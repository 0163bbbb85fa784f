using Ralvavik.Belnetix.ViewModels.Onboarding;
using Xamarin.Forms.Xaml;
using Ralvavik.Belnetix.Extensions;

namespace Ralvavik.Belnetix.Views.Onboarding
{
    /// <summary>
    /// Page d'onboarding pour l'inscription de l'utilisateur.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingRegisterView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public OnboardingRegisterView()
        {
            // Creates the XAML-declared controls; code using them by name must run after this.
            InitializeComponent();
        }
    }
}
