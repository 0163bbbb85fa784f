using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Services.Pages
{
    /// <summary>
    /// Creates a page (its XAML wires the view model) and hands the navigation parameter to the
    /// view model before the page is shown.
    /// </summary>
    public class PageService : IPageService, ISingletonDependency
    {
        private readonly HashSet<Page> _shownPages = new HashSet<Page>();

        public Page MainPage
        {
            get => Application.Current.MainPage;
            set => Application.Current.MainPage = value;
        }

        public async Task<Page> CreatePage(Type viewType, object navigationParameter)
        {
            var page = (Page)Activator.CreateInstance(viewType);
            if (page.BindingContext is XamarinViewModel viewModel)
            {
                // A shown page that can no longer be reached is gone for good, with every page that
                // left with it (a replaced detail or main stack); their view models then let go of
                // their subscriptions.
                page.Appearing += (sender, args) => _shownPages.Add(page);
                page.Disappearing += (sender, args) => ReleaseLeftPages();
                await viewModel.InitializeAsync(navigationParameter);
            }

            return page;
        }

        private void ReleaseLeftPages()
        {
            var reachable = Reachable(MainPage);
            foreach (var left in _shownPages.Where(page => !reachable.Contains(page)).ToList())
            {
                _shownPages.Remove(left);
                var viewModel = (XamarinViewModel)left.BindingContext;
                viewModel.PageRemoved();
                DependencyResolver.Resolve<INavigationService>().ViewModels.Remove(viewModel);
            }
        }

        private static HashSet<Page> Reachable(Page from)
        {
            var seen = new HashSet<Page>();
            var waiting = new Stack<Page>();
            waiting.Push(from);
            while (waiting.Count > 0)
            {
                var current = waiting.Pop();
                if (current == null || !seen.Add(current))
                {
                    continue;
                }

                foreach (var child in current.Navigation.ModalStack.Concat(current.Navigation.NavigationStack))
                {
                    waiting.Push(child);
                }

                if (current is MasterDetailPage masterDetailPage)
                {
                    waiting.Push(masterDetailPage.Master);
                    waiting.Push(masterDetailPage.Detail);
                }
            }

            return seen;
        }
    }
}
