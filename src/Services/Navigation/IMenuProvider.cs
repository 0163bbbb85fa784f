/*
 * Declares one call that builds the menu items allowed by a dictionary of granted permissions,
 * with isMainMenu choosing the main menu or another one.
 */
using System.Collections.Generic;
using MvvmHelpers;
using Ralvavik.Belnetix.Models.NavigationMenu;

namespace Ralvavik.Belnetix.Services.Navigation
{
    public interface IMenuProvider
    {
        ObservableRangeCollection<NavigationMenuItem> GetAuthorizedMenuItems(Dictionary<string, string> grantedPermissions, bool isMainMenu);
    }
}
