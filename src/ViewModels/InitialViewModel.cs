using System.Threading.Tasks;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    /// <summary>
    /// Loads what the app needs once the user is signed in and hands it on: the group badge data
    /// for the side menu.
    /// </summary>
    public class InitialViewModel : XamarinViewModel
    {
        private readonly IMyGroupsListAppService _myGroupsListAppService;

        public InitialViewModel(IMyGroupsListAppService myGroupsListAppService)
        {
            _myGroupsListAppService = myGroupsListAppService;
        }

        public Task LoadGroupBadgeCountAsync()
        {
            return WebRequestExecuter.Execute(() => _myGroupsListAppService.GetGroupBadgeCount(), result =>
            {
                SendGroupBadgeCount(result);
                return Task.CompletedTask;
            }, showErrorsDialogs: false);
        }

        /// <summary>
        /// The side menu shows the badge on its group item for a group admin or teacher with
        /// requests waiting.
        /// </summary>
        public void SendGroupBadgeCount(MyGroupBadgeCountDto badgeCount)
        {
            MessagingCenter.Send(this, MessagingCenterKeys.GroupBadgeCountMetaDataReceived, badgeCount);
        }
    }
}
