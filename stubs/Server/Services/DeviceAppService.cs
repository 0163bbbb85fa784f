// Stand-in for the backend: the phones registered for push notifications and their users.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.Device;
using Ralvavik.Belnetix.Device.Dto;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<Device> Devices { get; set; } = new List<Device>();
    }

    public class Device
    {
        public long Id { get; set; }

        public int NotificationPlatform { get; set; }

        public string Handle { get; set; }

        public string AppVersion { get; set; }

        public string Version { get; set; }

        public string Model { get; set; }

        public List<long> UserIds { get; set; } = new List<long>();
    }

    public class DeviceAppService : AppServiceBase, IDeviceAppService
    {
        public Task UpdateDeviceInfo(UpdateDeviceInputDto input)
        {
            var device = Find(input.DeviceId);
            device.AppVersion = input.AppVersion;
            device.Version = input.Version;
            return Task.CompletedTask;
        }

        public Task<long?> RegisterOnlyDevice(RegisterOnlyDeviceInputDto input)
        {
            var device = new Device
            {
                Id = Store.NextId(),
                NotificationPlatform = input.NotificationPlatform,
                Handle = input.DeviceHandle,
                AppVersion = input.AppVersion,
                Version = input.Version,
                Model = input.Model
            };
            Store.Devices.Add(device);
            return Task.FromResult<long?>(device.Id);
        }

        public Task UpdateDeviceToken(UpdateDeviceTokenInputDto input)
        {
            var device = Find(input.DeviceId);
            device.Handle = input.NewTokenValue;
            device.NotificationPlatform = input.NotificationPlatform;
            return Task.CompletedTask;
        }

        public Task RegisterUserToDevice(long deviceId)
        {
            var device = Find(deviceId);
            if (!device.UserIds.Contains(CurrentUser.Id))
            {
                device.UserIds.Add(CurrentUser.Id);
            }

            return Task.CompletedTask;
        }

        public Task<bool> UnregisterDevice(DeviceInput input)
        {
            var device = Store.Devices.FirstOrDefault(d => d.Id == input.DeviceId);
            return Task.FromResult(device != null && device.UserIds.Remove(input.UserId));
        }

        private Device Find(long? id)
        {
            return Store.Devices.FirstOrDefault(d => d.Id == id) ?? throw new UserFriendlyException("Unknown device.");
        }
    }
}
