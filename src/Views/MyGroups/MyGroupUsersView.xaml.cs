using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MyGroups
{
    /// <summary>
    /// Page des utilisateurs de chaque groupes de l'utilisateur.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGroupUsersView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public MyGroupUsersView()
        {
            // Loads the compiled XAML so named controls exist before any later setup.
            InitializeComponent();
        }
    }
}
