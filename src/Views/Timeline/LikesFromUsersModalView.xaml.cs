using Ralvavik.Belnetix.ViewModels.Timeline;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views.Timeline
{
    /// <summary>
    /// Liste des utilisateurs ayants aimés.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LikesFromUsersModalView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public LikesFromUsersModalView()
        {
            // Builds the modal's controls from its compiled XAML before any other setup.
            InitializeComponent();
        }
    }
}
