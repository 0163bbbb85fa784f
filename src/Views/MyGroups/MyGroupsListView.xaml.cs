/*
 * Code-behind of a Xamarin.Forms page whose XAML is compiled at build time, adding no handlers of
 * its own.
 */
using Ralvavik.Belnetix.ViewModels.MyGroups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralvavik.Belnetix.Services;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.Views.MyGroups
{
    /// <summary>
    /// Page des groupes de l'utilisateur.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGroupsListView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public MyGroupsListView()
        {
            // Builds the elements declared in XAML; fields for named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
