/*
 * Drives Xamarin.Forms page navigation through the page service's MainPage. InitializeAsync picks
 * the main or login view. SetMainPage replaces or pushes onto the root NavigationPage, while
 * SetDetailPageAsync swaps the Detail of a MasterDetailPage, which may sit on top of that root
 * stack. SetDetailPageAsync also logs a PageOpened event to App Center Analytics and records the
 * menu page being left in MenuNavigationHistory. HandleBackButtonPress pops that history to return
 * to the earlier menu page. The menu item list is read lazily from a MainViewModel found in
 * ViewModels and cached until ResetNavigationMenuItems clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Models.NavigationMenu;
using Ralvavik.Belnetix.Services.Pages;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Services.Navigation
{
    /// <summary>
    /// Registered as a singleton, so the view-model list, menu history, menu cache and navigation
    /// flag are shared by all callers.
    /// </summary>
    public class NavigationService : INavigationService, ISingletonDependency
    {
        /// <summary>
        /// NavigationMenuItems looks here for a MainViewModel; until one is added, menu lookups
        /// yield null and no menu history is recorded.
        /// </summary>
        public List<XamarinViewModel> ViewModels { get; set; } = new List<XamarinViewModel>();
        /// <summary>
        /// View types of menu pages that were replaced in the detail area, newest on top;
        /// HandleBackButtonPress consumes it.
        /// </summary>
        public Stack<Type> MenuNavigationHistory { get; set; } = new Stack<Type>();
        public NavigationService(
            IAccessTokenManager accessTokenManager, IPageService pageService)
        {
            _accessTokenManager = accessTokenManager;
            _pageService = pageService;
        }

        #region Fields and -properties

        private readonly IAccessTokenManager _accessTokenManager;
        private readonly IPageService _pageService;

        /// <summary>
        /// A call to SetDetailPageAsync made while another is still awaiting returns at once; the
        /// flag is reset in finally, so a failed page creation does not block later navigation.
        /// </summary>
        private bool _isNavigating;
        private List<NavigationMenuItem> _navigationMenuItems;
        /// <summary>
        /// Union joins the main and sub menu items and drops duplicates by the item type's
        /// equality. The match on MainViewModel uses exact GetType(), so a subclass is not found.
        /// When none is registered, null is returned without caching, so the next read tries again.
        /// Once cached, later changes to the view model's menus are not seen until
        /// ResetNavigationMenuItems.
        /// </summary>
        private List<NavigationMenuItem> NavigationMenuItems
        {
            get
            {
                if (_navigationMenuItems != null)
                {
                    return _navigationMenuItems;
                }
                else
                {
                    var mainViewModel = (MainViewModel)(ViewModels.FirstOrDefault(x => x.GetType() == typeof(MainViewModel)));
                    if (mainViewModel != null)
                        _navigationMenuItems = mainViewModel.MainMenuItems.Union(mainViewModel.SubMenuItems).ToList();
                    else
                        _navigationMenuItems = null;

                    return _navigationMenuItems;
                }
            }
        }

        /// <summary>
        /// A logged-in user gets MainView through SetMainPage, which leaves the existing history in
        /// place. Otherwise LoginView replaces the whole root stack. The App Center user id is set
        /// only when an authentication result is present.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (_accessTokenManager.IsUserLoggedIn)
            {
                await SetMainPage<MainView>();
                if (_accessTokenManager.AuthenticateResult != null)
                {
                    AppCenter.SetUserId(_accessTokenManager.AuthenticateResult.UserId.ToString());
                }
            }
            else
            {
                await SetMainPage<LoginView>(null, true);
            }
        }
        #endregion
        public ViewVariable ViewVariable { get; set; }

        /// <summary>
        /// If MainPage is a NavigationPage, clearNavigationHistory chooses between a new colored
        /// root and a push onto the existing stack. For any other MainPage, null included, a plain
        /// NavigationPage is created without bar colors and the flag has no effect.
        /// </summary>
        public async Task SetMainPage<TView>(object navigationParameter = null, bool clearNavigationHistory = false) where TView : IXamarinView
        {
            Page newPage = await _pageService.CreatePage(typeof(TView), navigationParameter);

            if (_pageService.MainPage is NavigationPage navigationPage)
            {
                if (clearNavigationHistory)
                {
                    _pageService.MainPage = new NavigationPage(newPage)
                    {
                        BarBackgroundColor = (Color)Application.Current.Resources["DigiGreen"],
                        BarTextColor = Color.White
                    };
                }
                else
                {
                    await navigationPage.Navigation.PushAsync(newPage);
                }
            }
            else
            {
                _pageService.MainPage = new NavigationPage(newPage);
            }
        }

        /// <summary>
        /// Works only when MainPage, or the top page of the root NavigationPage, is a
        /// MasterDetailPage; otherwise it returns silently. With pushToStack and a NavigationPage
        /// detail, the new page is pushed and the detail back stack is kept. Otherwise Detail is
        /// replaced by a new NavigationPage, which discards the old detail stack.
        /// </summary>
        public async Task SetDetailPageAsync(Type viewType, object navigationParameter = null, bool pushToStack = false, bool pushToMenuNavigationHistory = true)
        {
            NavigationPage navPage = null;

            if (_isNavigating)
            {
                return;
            }

            _isNavigating = true;

            var currentPage = (_pageService.MainPage as NavigationPage)?.Navigation.NavigationStack.Last() ?? _pageService.MainPage;

            if (!(currentPage is MasterDetailPage masterDetailPage))
            {
                _isNavigating = false;
                return;
            }

            try
            {
                // Logged before the page is created, so an event is sent even if CreatePage fails.
                AppCenterLog(currentPage, viewType);

                Page newPage = await _pageService.CreatePage(viewType, navigationParameter);

                if (pushToStack && (navPage = masterDetailPage.Detail as NavigationPage) != null)
                {
                    await navPage.PushAsync(newPage);
                }
                else
                {
                    // Records the page currently on top of the detail stack before it is
                    // discarded; HandleBackButtonPress passes false here so returning does not
                    // re-record the page being left.
                    if (masterDetailPage.Detail is NavigationPage navigationPage && pushToMenuNavigationHistory)
                    {
                        Type currentView = navigationPage.CurrentPage.GetType();
                        PushCurrentViewToMenuNavigationHistory(currentView);
                    }

                    masterDetailPage.Detail = new NavigationPage(newPage)
                    {
                        BarBackgroundColor = (Color)Application.Current.Resources["DigiGreen"],
                        BarTextColor = Color.White
                    };
                }
            }
            finally
            {
                _isNavigating = false;
            }
        }

        /// <summary>
        /// Only types that match a menu item's ViewType are pushed, so pages reached through
        /// pushToStack or non-menu views never enter the history.
        /// </summary>
        private void PushCurrentViewToMenuNavigationHistory(Type currentView)
        {
            var isMenuItemPage = NavigationMenuItems?.Any(x => x.ViewType == currentView);
            if (isMenuItemPage.HasValue && isMenuItemPage.Value)
            {
                MenuNavigationHistory.Push(currentView);
            }
        }

        /// <summary>
        /// PreviousPage is null unless the current page is a MasterDetailPage whose Detail is a
        /// NavigationPage.
        /// </summary>
        private void AppCenterLog(Page currentPage, Type newType)
        {
            var currentMasterDetailPage = (currentPage as MasterDetailPage);
            var currentNavigationPage = currentMasterDetailPage?.Detail as NavigationPage;
            var currentPageInNavigationPage = currentNavigationPage?.CurrentPage;

            var properties = new Dictionary<string, string> {
                { "NewPage", newType.FullName },
                { "PreviousPage", currentPageInNavigationPage?.ToString() }
            };
            Analytics.TrackEvent("PageOpened", properties);
        }

        /// <summary>
        /// Pops in this order: the detail stack when it holds more than one page, then the root
        /// navigation stack, then the detail of a MasterDetailPage that is itself MainPage. Returns
        /// null when MainPage fits none of these.
        /// </summary>
        public async Task<Page> GoBackAsync()
        {
            if (_pageService.MainPage is NavigationPage mainNavigationPage)
            {
                var currentPage = mainNavigationPage.Navigation.NavigationStack.Last();

                if (currentPage is MasterDetailPage masterDetailPage && masterDetailPage.Detail is NavigationPage navPage)
                {

                    if (navPage.Navigation.NavigationStack.Count > 1)
                    {
                        return await navPage.Navigation.PopAsync();
                    }

                }

                return await mainNavigationPage.Navigation.PopAsync();
            }

            if (_pageService.MainPage is MasterDetailPage mainMasterDetailPage && mainMasterDetailPage.Detail is NavigationPage detailNavPage)
            {
                return await detailNavPage.Navigation.PopAsync();
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the detail shows a menu page and the history holds an earlier
        /// menu view that is still in the menu; otherwise it returns false. Example: Timeline then
        /// Messages then Calendar leaves the history as Timeline, Messages; pressing back on
        /// Calendar pops Messages and shows it, and pressing back again pops Timeline.
        /// </summary>
        public async Task<bool> HandleBackButtonPress()
        {
            var currentPage = _pageService.MainPage;
            if (currentPage is NavigationPage)
            {
                currentPage = (currentPage as NavigationPage).Navigation.NavigationStack.Last();
            }

            if (!(currentPage is MasterDetailPage masterDetailPage))
            {
                return false;
            }

            if (!(masterDetailPage.Detail is NavigationPage navPage))
            {
                return false;
            }

            Type currentPageType = navPage.CurrentPage.GetType();
            NavigationMenuItem currentPageMenuItem = NavigationMenuItems?.FirstOrDefault(x => x.ViewType == currentPageType);

            if (currentPageMenuItem != null && MenuNavigationHistory.Count > 0)
            {
                // The entry is removed even if no matching menu item is found, in which case the
                // method falls through and returns false.
                var lastMenuItemView = MenuNavigationHistory.Pop();

                var menuItemToNavigate = NavigationMenuItems.FirstOrDefault(x => x.ViewType == lastMenuItemView);
                if (menuItemToNavigate != null)
                {
                    // Clears every selection before marking the target, so only the menu entry of
                    // the page being shown stays highlighted.
                    NavigationMenuItems.ForEach(x => x.IsSelected = false);
                    menuItemToNavigate.IsSelected = true;

                    await SetDetailPageAsync(lastMenuItemView, null, false, false);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the cached menu list is dropped; MenuNavigationHistory is kept, and the next read
        /// of NavigationMenuItems rebuilds the list from MainViewModel.
        /// </summary>
        public void ResetNavigationMenuItems()
        {
            _navigationMenuItems = null;
        }
    }
}
