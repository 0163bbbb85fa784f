using System.Linq;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.ViewModels;
using Xamarin.Forms.Xaml;

namespace Ralvavik.Belnetix.Views
{
    /// <summary>
    /// Main page: the side menu and the detail page of the chosen menu item.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : IXamarinView
    {
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On the first appearance the placeholder detail is replaced by the first main menu item,
        /// and what a signed-in user needs is started.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Detail == StartDetail && BindingContext is MainViewModel viewModel)
            {
                viewModel.MenuItemSelectedCommand.Execute(viewModel.MainMenuItems.First());
                DependencyResolver.Resolve<InitialViewModel>().StartAsync().SafeFireAndForgetWithErrorTracking();
            }
        }

        /// <summary>
        /// The phone's back button: the detail's own stack first, then the menu pages visited
        /// before; the login screen under this page is never gone back to.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!base.OnBackButtonPressed())
            {
                DependencyResolver.Resolve<INavigationService>().HandleBackButtonPress().SafeFireAndForgetWithErrorTracking();
            }

            return true;
        }
    }
}
