/*
 * Declares calls to show a modal, either from a page or from a view type with a navigation
 * parameter, and to close a modal, which returns a Page.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.Views;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Services.Modal
{
    public interface IModalService
    {
        Task ShowModalAsync(Page page);

        Task ShowModalAsync<TView>(object navigationParameter) where TView : IXamarinView;

        Task<Page> CloseModalAsync();
    }
}
