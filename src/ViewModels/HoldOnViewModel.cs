/*
 * Opens the link-child modal with no navigation data. A new command is created on each read of the
 * property instead of being cached.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;

namespace Ralvavik.Belnetix.ViewModels
{
    public class HoldOnViewModel : XamarinViewModel
    {
        public ICommand GoToLinkGroupCommand => new AsyncCommandWithErrorTracking(GoToLinkGroup);

        public async Task GoToLinkGroup()
        {
            await ModalService.ShowModalAsync<LinkChildView>(null);
        }
    }
}
