using System.Threading.Tasks;
using System;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Notifications.Dto;

namespace Ralvavik.Belnetix.Notifications
{
    public interface INotificationAppService : IApplicationService
    {
        Task<GetNotificationSettingsOutput> GetNotificationSettingsNewFormat();

        Task UpdateNotificationSettingsNewFormat(UpdateNotificationSettingsInput input);

        /// <summary>
        /// Sends a test push notification to the current user's devices.
        /// </summary>
        Task TestPushNotification();

        /// <summary>
        /// The current user's notifications, newest first.
        /// </summary>
        Task<ListResultDto<MobileNotificationDataDto>> GetMobileNotifications();

        Task SetNotificationAsRead(EntityDto<Guid> input);
    }
}
