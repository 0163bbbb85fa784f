/*
 * Maps INotificationAppService onto api/services/app/Notification/{method}. Settings are read with
 * a GET and written with a PUT.
 */
using System;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Notifications;
using Ralvavik.Belnetix.Notifications.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyNotificationAppService : ProxyAppServiceBase, INotificationAppService
    {
        public Task<GetNotificationSettingsOutput> GetNotificationSettingsNewFormat() => GetAsync<GetNotificationSettingsOutput>("GetNotificationSettingsNewFormat");

        public Task UpdateNotificationSettingsNewFormat(UpdateNotificationSettingsInput input) => PutAsync("UpdateNotificationSettingsNewFormat", input);

        /// <summary>
        /// With no input, the POST body is "{}".
        /// </summary>
        public Task TestPushNotification() => PostAsync("TestPushNotification");

        public Task<ListResultDto<MobileNotificationDataDto>> GetMobileNotifications() => GetAsync<ListResultDto<MobileNotificationDataDto>>("GetMobileNotifications");

        /// <summary>
        /// The Guid id travels in a JSON body; the result is discarded.
        /// </summary>
        public Task SetNotificationAsRead(EntityDto<Guid> input) => PostAsync("SetNotificationAsRead", input);
    }
}
