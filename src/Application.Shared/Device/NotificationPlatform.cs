namespace Ralvavik.Belnetix.Device
{
    /// <summary>
    /// Sent as an int in the device inputs.
    /// </summary>
    public enum NotificationPlatform
    {
        APNS = 1,
        FCM = 2
    }
}
