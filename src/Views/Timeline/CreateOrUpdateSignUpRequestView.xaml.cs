using Ralvavik.Belnetix.Controls;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Timeline
{
    /// <summary>
    /// Vue de création de sollicitation d'inscription.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateOrUpdateSignUpRequestView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public CreateOrUpdateSignUpRequestView()
        {
            // Instantiates the XAML controls; named fields stay null until this has run.
            InitializeComponent();
        }
    }
}
