/*
 * Opens the yearbook in the system browser and returns the app to its first authorized menu page.
 * Initialization sends the current access token to the yearbook service and opens the string it
 * returns with Browser.OpenAsync. When the page appears, PageAppearingCommand signals a menu
 * change and navigates to the first menu item that the user's granted permissions allow. Both
 * steps run inside SetBusyAsync.
 */
using Plugin.InAppBilling;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Yearbook;
using Ralvavik.Belnetix.Yearbook.Dto;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.ViewModels
{
    public class YearbookViewModel : XamarinViewModel
    {
        private readonly IYearbookAppService _yearbookAppService;
        private readonly IAccessTokenManager _accessTokenManager;
        private readonly IMenuProvider _menuProvider;
        private readonly IApplicationContext _applicationContext;
        private readonly IAccountService _accountService; 

        public YearbookViewModel(
            IYearbookAppService yearbookAppService,
            IAccessTokenManager accessTokenManager,
            IMenuProvider menuProvider,
            IApplicationContext applicationContext,
            IAccountService accountService
            )
        {
            _yearbookAppService = yearbookAppService;
            _accessTokenManager = accessTokenManager;
            _menuProvider = menuProvider;
            _applicationContext = applicationContext;
            _accountService = accountService;
        }

        public override Task InitializeAsync(object navigationData)
            => OpenYearbook();


        private Task OpenYearbook()
        {
            return SetBusyAsync(() =>
            {
                // The token is read at call time, so the service receives whichever token the
                // manager holds when the page initializes.
                var userDataDto = new UserDataDto
                {
                    AccessToken = _accessTokenManager.GetAccessToken()
                };

                // The returned string is passed to Browser.OpenAsync in the success callback, so
                // it has to be a URI the browser can open.
                return WebRequestExecuter.Execute(
                    () => _yearbookAppService.OpenKlasboek(userDataDto),
                    str => Browser.OpenAsync(str),
                    null,
                    null,
                    true);
            });
        }

        private ICommand _pageAppearingCommand;

        public ICommand PageAppearingCommand
            => _pageAppearingCommand ?? (_pageAppearingCommand = new AsyncCommandWithErrorTracking(OnAppearing));


        private Task OnAppearing()
        {
            return SetBusyAsync(() =>
            {
                var grantedPermissions = _applicationContext.Configuration.Auth.GrantedPermissions;
                // First throws if the granted permissions allow no menu item, so at least one
                // authorized item must exist.
                var firstMenu = _menuProvider.GetAuthorizedMenuItems(grantedPermissions, true).First();
                _accountService.MenuChanged();
                // The target view comes from the menu provider, so this page always hands off to
                // another view rather than staying visible.
                return NavigationService.SetDetailPageAsync(firstMenu.ViewType, null, true);
            });
        }
    }
}
