using Ralvavik.Belnetix.Controls;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.ViewModels.MyGroups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MyGroups
{
    /// <summary>
    /// Page des informations d'un groupe de l'utilisateur.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGroupDetailView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public MyGroupDetailView()
        {
            // Creates every control declared in the XAML; any code that reads or changes a named
            // element must come after this call.
            InitializeComponent();
        }
    }
}
