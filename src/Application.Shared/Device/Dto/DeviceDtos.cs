/*
 * Contracts for registering a device for notifications, updating its app and system versions,
 * replacing its push token, and naming a device together with a user.
 */
namespace Ralvavik.Belnetix.Device.Dto
{
    public class UpdateDeviceInputDto
    {
        public long? DeviceId { get; set; }

        public string AppVersion { get; set; }

        public string Version { get; set; }
    }

    public class RegisterOnlyDeviceInputDto
    {
        public long? DeviceId { get; set; }

        /// <summary>
        /// An int code for the notification platform, also sent again with token updates.
        /// </summary>
        public int NotificationPlatform { get; set; }

        public string DeviceHandle { get; set; }

        public string AppVersion { get; set; }

        public string Version { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }
    }

    public class UpdateDeviceTokenInputDto
    {
        /// <summary>
        /// The device id is required here, unlike the nullable ids in the other inputs.
        /// </summary>
        public long DeviceId { get; set; }

        public int NotificationPlatform { get; set; }

        public string NewTokenValue { get; set; }
    }

    public class DeviceInput
    {
        public long? DeviceId { get; set; }

        public long UserId { get; set; }
    }
}
