/*
 * Opens and closes modal pages on the app's main page, pushing or popping only when that page is a
 * NavigationPage and otherwise doing nothing. The generic show and CloseModalAsync share
 * _isNavigating. A call that arrives while another is running returns at once, and CloseModalAsync
 * returns null in that case.
 */
using Abp.Dependency;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Services.Pages;
using Ralvavik.Belnetix.Views;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Services.Modal
{
    public class ModalService : IModalService, ISingletonDependency
    {
        private readonly IPageService _pageService;
        /// <summary>
        /// Set while a generic show or a close is running; the non-generic ShowModalAsync neither
        /// reads nor sets it.
        /// </summary>
        private bool _isNavigating;

        public ModalService(IPageService pageService)
        {
            _pageService = pageService;
        }

        public async Task ShowModalAsync(Page page)
        {
            var main = _pageService.MainPage;
            if (main is NavigationPage mainPage)
            {
                await mainPage.Navigation.PushModalAsync(page);
            }
        }

        public async Task ShowModalAsync<TView>(object navigationParameter) where TView : IXamarinView
        {
            if (_isNavigating)
                return;

            _isNavigating = true;
            try
            {
                // The finally resets the flag even if page creation or the push throws, so later
                // calls are not blocked.
                var page = await _pageService.CreatePage(typeof(TView), navigationParameter);
                await ShowModalAsync(page);
            }
            finally
            {
                _isNavigating = false;
            }
        }

        public async Task<Page> CloseModalAsync()
        {
            if (_isNavigating)
                return null;

            _isNavigating = true;

            var main = _pageService.MainPage;
            if (main is NavigationPage mainPage)
            {
                try
                {
                    return await mainPage.Navigation.PopModalAsync();
                }
                finally
                {
                    _isNavigating = false;
                }
            }

            _isNavigating = false;
            return null;
        }
    }
}
