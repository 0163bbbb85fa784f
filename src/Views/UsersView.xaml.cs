using Ralvavik.Belnetix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Models.Users;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Page de liste des utilisateurs de l'application.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersView : IXamarinView
    {
        /// <summary>
        /// Constructeur.
        /// </summary>
        public UsersView()
        {
            // Must run before the list exists, since the item handler below is wired up from the
            // XAML.
            InitializeComponent();
        }

        /// <summary>
        /// Lors de l'affichage d'une ligne de la liste.
        /// </summary>
        /// <param name="sender">Objet.</param>
        /// <param name="e">Evenement.</param>
        public void ListView_OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // A binding context of another type makes this cast throw; an unset one fails on the
            // next call.
            var viewModel = (UsersViewModel)BindingContext;
            // Fires once per row shown and returns at once, so calls can overlap; non-user rows
            // pass null.
            viewModel.LoadMoreUserIfNeedsAsync(e.Item as UserListModel).SafeFireAndForgetWithErrorTracking();
        }
    }
}
