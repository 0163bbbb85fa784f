using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralvavik.Belnetix.Extensions;

namespace Ralvavik.Belnetix.Views.MyGroups
{
    /// <summary>
    /// Page d'ajout, de modification et de suppression des rôles pour l'utilisateur du groupe.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGroupUserRolesView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public MyGroupUserRolesView()
        {
            // Creates the controls declared in XAML; anything referencing them by name must follow
            // this line.
            InitializeComponent();
        }

    }
}
