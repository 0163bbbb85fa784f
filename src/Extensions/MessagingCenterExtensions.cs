using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Extensions
{
    /// <summary>
    /// Subscribes after removing any earlier subscription of the same subscriber, sender type and
    /// message, so a page added twice still handles each message once.
    /// </summary>
    public static class MessagingCenterExtensions
    {
        public static void SubscribeSafe<TSender>(this IMessagingCenter messagingCenter, object subscriber, string message,
            Action<TSender> callback, TSender source = null) where TSender : class
        {
            messagingCenter.Unsubscribe<TSender>(subscriber, message);
            messagingCenter.Subscribe(subscriber, message, callback, source);
        }

        /// <summary>
        /// The returned task is not awaited; its errors go to error tracking.
        /// </summary>
        public static void SubscribeSafe<TSender>(this IMessagingCenter messagingCenter, object subscriber, string message,
            Func<TSender, Task> callback, TSender source = null) where TSender : class
        {
            messagingCenter.SubscribeSafe<TSender>(subscriber, message, sender => callback(sender).SafeFireAndForgetWithErrorTracking(), source);
        }

        public static void SubscribeSafe<TSender, TArgs>(this IMessagingCenter messagingCenter, object subscriber, string message,
            Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            messagingCenter.Unsubscribe<TSender, TArgs>(subscriber, message);
            messagingCenter.Subscribe(subscriber, message, callback, source);
        }
    }
}
