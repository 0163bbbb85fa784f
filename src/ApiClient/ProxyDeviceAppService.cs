/*
 * Maps IDeviceAppService onto api/services/app/Device/{method}, using PUT for updates and POST for
 * registration.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.Device;
using Ralvavik.Belnetix.Device.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyDeviceAppService : ProxyAppServiceBase, IDeviceAppService
    {
        public Task UpdateDeviceInfo(UpdateDeviceInputDto input) => PutAsync("UpdateDeviceInfo", input);

        /// <summary>
        /// long? keeps a null result as null instead of 0.
        /// </summary>
        public Task<long?> RegisterOnlyDevice(RegisterOnlyDeviceInputDto input) => PostAsync<long?>("RegisterOnlyDevice", input);

        public Task UpdateDeviceToken(UpdateDeviceTokenInputDto input) => PutAsync("UpdateDeviceToken", input);

        /// <summary>
        /// The id travels as the JSON body {"deviceId": …}, not as a query parameter.
        /// </summary>
        public Task RegisterUserToDevice(long deviceId) => PostAsync("RegisterUserToDevice", new { deviceId });

        public Task<bool> UnregisterDevice(DeviceInput input) => PostAsync<bool>("UnregisterDevice", input);
    }
}
