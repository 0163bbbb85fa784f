using Ralvavik.Belnetix.ViewModels.MyGroups;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MyGroups
{
    /// <summary>
    /// Vue de l'imprimeur du code groupe.
    /// </summary> 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrintGroupCodeModalView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public PrintGroupCodeModalView()
        {
            // Builds the modal's controls from its XAML compiled at build time.
            InitializeComponent();
        }
    }
}
