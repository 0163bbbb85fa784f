using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.MyGroups
{
    /// <summary>
    /// Vue de création d'un nouveau groupe.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateGroupView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public CreateGroupView()
        {
            // Loads the XAML-declared controls; named fields are null before this.
            InitializeComponent();
        }
    }
}
