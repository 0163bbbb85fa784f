/*
 * Declares the server calls for a device record; RegisterOnlyDevice returns the device's server id
 * as a nullable long, and RegisterUserToDevice takes a device id as a plain long.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.Device.Dto;

namespace Ralvavik.Belnetix.Device
{
    public interface IDeviceAppService : IApplicationService
    {
        Task UpdateDeviceInfo(UpdateDeviceInputDto input);

        /// <summary>
        /// Returns the id the server keeps for the device.
        /// </summary>
        Task<long?> RegisterOnlyDevice(RegisterOnlyDeviceInputDto input);

        Task UpdateDeviceToken(UpdateDeviceTokenInputDto input);

        Task RegisterUserToDevice(long deviceId);

        Task<bool> UnregisterDevice(DeviceInput input);
    }
}
