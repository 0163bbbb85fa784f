using Ralvavik.Belnetix.ViewModels.Timeline;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Timeline
{
    /// <summary>
    /// Réponses à une sollicitation d'accompagnateurs.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpResultsView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public SignUpResultsView()
        {
            // Builds the page from its XAML; named fields are null until then.
            InitializeComponent();
        }
    }
}
