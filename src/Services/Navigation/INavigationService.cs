/*
 * Declares navigation over the app's pages: setting the main page by view type, replacing the
 * detail page with optional pushes to the stack and menu history, going back, and handling a back
 * button press. The view model list, the menu history stack and ViewVariable are exposed as
 * settable state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Services.Navigation
{
    public interface INavigationService
    {
        List<XamarinViewModel> ViewModels { get; set; }

        Stack<Type> MenuNavigationHistory { get; set; }

        ViewVariable ViewVariable { get; set; }

        Task InitializeAsync();

        Task SetMainPage<TView>(object navigationParameter = null, bool clearNavigationHistory = false) where TView : IXamarinView;

        Task SetDetailPageAsync(Type viewType, object navigationParameter = null, bool pushToStack = false, bool pushToMenuNavigationHistory = true);

        Task<Page> GoBackAsync();

        Task<bool> HandleBackButtonPress();

        void ResetNavigationMenuItems();
    }
}
