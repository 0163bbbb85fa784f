using Xamarin.Forms.Xaml;
using Ralvavik.Belnetix.Extensions;
using Abp.Configuration;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Interface de création du premier groupe.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeCreateGroupView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public WelcomeCreateGroupView()
        {
            // Builds the XAML-declared controls; code using their names must follow this call,
            // never precede it.
            InitializeComponent();
        }
    }
}
