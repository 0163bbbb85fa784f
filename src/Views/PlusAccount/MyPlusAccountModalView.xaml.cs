using Xamarin.Essentials;
using Ralvavik.Belnetix.Services;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.PlusAccount
{
    /// <summary>
    /// Modal permettant la gestion des achats de progrès.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPlusAccountModalView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public MyPlusAccountModalView()
        {
            // Builds the modal from its compiled XAML; named controls exist only after this call.
            InitializeComponent();
        }
    }
}
