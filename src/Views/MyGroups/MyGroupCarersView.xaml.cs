using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MyGroups
{
    /// <summary>
    /// Page des accompagnateurs connectés aux groupes de l'utilisateur.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGroupCarersView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public MyGroupCarersView()
        {
            // Builds the page from its compiled XAML; named controls exist only once this returns.
            InitializeComponent();
        }
    }
}
