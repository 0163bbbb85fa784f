// Stand-in for the backend: the users' notifications, their subscriptions per group and type, and the
// push test (no push service here: the notification is kept and printed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Notifications;
using Abp.UI;
using Ralvavik.Belnetix.Notifications;
using Ralvavik.Belnetix.Notifications.Dto;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<UserNotificationItem> UserNotifications { get; set; } = new List<UserNotificationItem>();

        /// <summary>The subscriptions users changed; one not here is subscribed with push and without email.</summary>
        public List<NotificationSubscription> NotificationSubscriptions { get; set; } = new List<NotificationSubscription>();

        /// <summary>Puts a notification in the user's list and "pushes" it to their registered devices.</summary>
        public void Notify(User user, string text)
        {
            UserNotifications.Add(new UserNotificationItem { Id = Guid.NewGuid(), UserId = user.Id, Text = text, CreationTime = DateTime.UtcNow });
            Console.WriteLine("[push] to " + user.UserName + " (" + Devices.Count(d => d.UserIds.Contains(user.Id)) + " devices): " + text);
        }
    }

    public class UserNotificationItem
    {
        public Guid Id { get; set; }

        public long UserId { get; set; }

        public string Text { get; set; }

        public DateTime CreationTime { get; set; }

        public UserNotificationState State { get; set; }
    }

    public class NotificationSubscription : NotificationSubscriptionDto
    {
        public long UserId { get; set; }
    }

    public class NotificationAppService : AppServiceBase, INotificationAppService
    {
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            { "NewPost", "New posts" },
            { "NewMessage", "New messages" },
            { "NewEvent", "New events" }
        };

        public Task<GetNotificationSettingsOutput> GetNotificationSettingsNewFormat()
        {
            return Task.FromResult(new GetNotificationSettingsOutput
            {
                Notifications = Names().Select(n =>
                {
                    var stored = Stored(n.Key);
                    return new NotificationSubscriptionWithDisplayNameDto
                    {
                        Name = n.Key,
                        DisplayName = n.Value,
                        IsSubscribed = stored?.IsSubscribed ?? true,
                        ReceivePushNotifications = stored?.ReceivePushNotifications ?? true,
                        ReceiveEmailNotifications = stored?.ReceiveEmailNotifications ?? false
                    };
                }).ToList()
            });
        }

        public Task UpdateNotificationSettingsNewFormat(UpdateNotificationSettingsInput input)
        {
            var names = Names();
            foreach (var item in input.Notifications ?? new List<NotificationSubscriptionDto>())
            {
                if (item.Name == null || !names.ContainsKey(item.Name))
                {
                    throw new UserFriendlyException("Unknown notification: " + item.Name);
                }

                var stored = Stored(item.Name);
                if (stored == null)
                {
                    stored = new NotificationSubscription { UserId = CurrentUser.Id, Name = item.Name };
                    Store.NotificationSubscriptions.Add(stored);
                }

                stored.IsSubscribed = item.IsSubscribed;
                stored.ReceivePushNotifications = item.ReceivePushNotifications;
                stored.ReceiveEmailNotifications = item.ReceiveEmailNotifications;
            }

            return Task.CompletedTask;
        }

        public Task TestPushNotification()
        {
            Store.Notify(CurrentUser, "This is a test notification. Push notifications work on this device.");
            return Task.CompletedTask;
        }

        public Task<ListResultDto<MobileNotificationDataDto>> GetMobileNotifications()
        {
            var user = CurrentUser;
            return Task.FromResult(new ListResultDto<MobileNotificationDataDto>(Store.UserNotifications.Where(n => n.UserId == user.Id)
                .OrderByDescending(n => n.CreationTime)
                .Select(n => new MobileNotificationDataDto { Id = n.Id, Text = n.Text, CreationTime = n.CreationTime, Read = n.State })
                .ToList()));
        }

        public Task SetNotificationAsRead(EntityDto<Guid> input)
        {
            var notification = Store.UserNotifications.FirstOrDefault(n => n.Id == input.Id && n.UserId == CurrentUser.Id)
                ?? throw new UserFriendlyException("This notification does not exist.");
            notification.State = UserNotificationState.Read;
            return Task.CompletedTask;
        }

        /// <summary>One subscription per notification type in each of the user's groups, e.g. "NewPost.1".</summary>
        private Dictionary<string, string> Names()
        {
            var user = CurrentUser;
            return Store.Groups.Where(g => g.TenantId == user.TenantId && g.Members.ContainsKey(user.Id))
                .SelectMany(g => Types.Select(t => new { Name = t.Key + "." + g.Id, DisplayName = t.Value + " in " + g.Name }))
                .ToDictionary(n => n.Name, n => n.DisplayName);
        }

        private NotificationSubscription Stored(string name)
        {
            return Store.NotificationSubscriptions.FirstOrDefault(s => s.UserId == CurrentUser.Id && s.Name == name);
        }
    }
}
