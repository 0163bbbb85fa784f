namespace Ralvavik.Belnetix.Helpers
{
    /// <summary>
    /// Push notification registration on the phone; the platform project registers the
    /// implementation in Xamarin.Forms' DependencyService.
    /// </summary>
    public interface INotificationHelper
    {
        bool IsRegisteredForNotifications();

        /// <summary>
        /// Asks the phone to allow notifications, or opens its settings when they were refused.
        /// </summary>
        void RegisterForNotification();
    }
}
