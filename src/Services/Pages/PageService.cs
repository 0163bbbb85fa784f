using System;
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
                await viewModel.InitializeAsync(navigationParameter);
            }

            return page;
        }
    }
}
