using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MyGroups
{
    /// <summary>
    /// Page de création d'un nouveau groupe.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessCreateGroupView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public AssessCreateGroupView()
        {
            // Creates the page's controls from its compiled XAML layout.
            InitializeComponent();
        }
    }
}
