// Stand-in for the Plugin.AzurePushNotification package: a device token made once per process; nothing is registered anywhere.
using System;

namespace Plugin.AzurePushNotification
{
    public static class CrossAzurePushNotification
    {
        public static AzurePushNotificationImplementation Current { get; } = new AzurePushNotificationImplementation();
    }

    public class AzurePushNotificationImplementation
    {
        public string Token { get; } = Guid.NewGuid().ToString("N");
    }
}
