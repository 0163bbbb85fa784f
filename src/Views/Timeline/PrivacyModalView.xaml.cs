using Ralvavik.Belnetix.ViewModels.Timeline;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Timeline
{
    /// <summary>
    /// Modal de sélection du type de confidentialité.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyModalView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public PrivacyModalView()
        {
            // Creates the modal's controls from the XAML compiled at build time.
            InitializeComponent();
        }
    }
}
