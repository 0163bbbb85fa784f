using System.Threading.Tasks;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;
using Ralvavik.Belnetix.Services.Device;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    /// <summary>
    /// Does what the app needs once a user is signed in: the phone is registered for the user's
    /// notifications, and the group badge data is handed to the side menu.
    /// </summary>
    public class InitialViewModel : XamarinViewModel
    {
        private readonly IMyGroupsListAppService _myGroupsListAppService;
        private readonly IDeviceService _deviceService;

        public InitialViewModel(IMyGroupsListAppService myGroupsListAppService, IDeviceService deviceService)
        {
            _myGroupsListAppService = myGroupsListAppService;
            _deviceService = deviceService;
        }

        public async Task StartAsync()
        {
            await _deviceService.UpdateDeviceInfo();
            await _deviceService.RegisterUserToDevice();
            await LoadGroupBadgeCountAsync();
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
