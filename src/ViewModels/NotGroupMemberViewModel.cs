/*
 * Offers a command that opens the LinkChildView modal, the same modal MyChildrenViewModel uses for
 * adding a child.
 */
#region

using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;

#endregion

namespace Ralvavik.Belnetix.ViewModels;

public class NotGroupMemberViewModel : XamarinViewModel
{
    /// <summary>
    /// Builds a new command on every read.
    /// </summary>
    public ICommand GoToLinkGroupCommand =>
        new AsyncCommandWithErrorTracking(GoToLinkGroup);

    public async Task GoToLinkGroup()
    {
        await ModalService.ShowModalAsync<LinkChildView>(null);
    }
}
