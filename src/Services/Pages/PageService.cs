using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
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
                // A page that disappears and can no longer be reached is gone for good; its view
                // model then lets go of its subscriptions.
                page.Disappearing += (sender, args) =>
                {
                    if (!IsReachable(MainPage, page))
                    {
                        viewModel.PageRemoved();
                    }
                };
                await viewModel.InitializeAsync(navigationParameter);
            }

            return page;
        }

        private static bool IsReachable(Page from, Page page)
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

                if (current == page)
                {
                    return true;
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

            return false;
        }
    }
}
