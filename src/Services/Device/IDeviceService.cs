/*
 * Declares device registration calls: updating device info and the device token, registering the
 * device alone or with a user, and unregistering it by user id.
 */
using System.Threading.Tasks;

namespace Ralvavik.Belnetix.Services.Device
{
    public interface IDeviceService
    {
        Task UpdateDeviceInfo();

        Task RegisterOnlyDevice();

        Task UpdateDeviceToken(string token);

        Task RegisterUserToDevice();

        Task<bool> UnregisterDevice(long userId);
    }
}
