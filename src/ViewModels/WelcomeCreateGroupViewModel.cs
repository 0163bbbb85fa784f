/*
 * Offers one command that replaces the detail page with the group-creation view.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.MyGroups;

namespace Ralvavik.Belnetix.ViewModels
{
    public class WelcomeCreateGroupViewModel : XamarinViewModel
    {
        /// <summary>
        /// Unlike the cached commands elsewhere, this property builds a new command object on every
        /// read.
        /// </summary>
        public ICommand GoToCreateGroupCommand => new AsyncCommandWithErrorTracking(GoToCreateGroup);

        public async Task GoToCreateGroup()
        {
            await NavigationService.SetDetailPageAsync(typeof(CreateGroupView), null, true);
        }
     
    }
}
