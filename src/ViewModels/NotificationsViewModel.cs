/*
 * Loads the user's notifications once when the page opens, mapping the server items to models.
 * Tapping an unread notification sends one request to mark it read and then changes the model's
 * state in place, so the list is not reloaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Abp.Notifications;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Models.Notifications;
using Ralvavik.Belnetix.Notifications;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels
{
    /// <summary>
    /// Lists the user's notifications, newest first; tapping an unread one marks it as read.
    /// </summary>
    public class NotificationsViewModel : XamarinViewModel
    {
        private readonly INotificationAppService _notificationAppService;
        private ObservableRangeCollection<UserNotificationModel> _notifications = new ObservableRangeCollection<UserNotificationModel>();
        private ICommand _notificationTappedCommand;

        /// <summary>
        /// Created on first use; the tapped notification arrives as the command parameter.
        /// </summary>
        public ICommand NotificationTappedCommand => _notificationTappedCommand ??= new AsyncCommandWithErrorTracking<UserNotificationModel>(NotificationTapped);

        public ObservableRangeCollection<UserNotificationModel> Notifications
        {
            get => _notifications;
            set => SetProperty(ref _notifications, value);
        }

        public NotificationsViewModel(INotificationAppService notificationAppService)
        {
            _notificationAppService = notificationAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            return SetBusyAsync(() => WebRequestExecuter.Execute(() => _notificationAppService.GetMobileNotifications(), result =>
            {
                // A new collection replaces the old one, so the view sees a new Notifications
                // value rather than item changes.
                Notifications = new ObservableRangeCollection<UserNotificationModel>(ObjectMapper.Map<List<UserNotificationModel>>(result.Items));
                return Task.CompletedTask;
            }));
        }

        private Task NotificationTapped(UserNotificationModel notification)
        {
            // Read notifications make no request.
            if (!notification.IsUnread)
            {
                return Task.CompletedTask;
            }

            // No busy indicator is shown here, unlike the first load. State becomes Read only
            // inside the callback handed to WebRequestExecuter, never before the request is sent.
            return WebRequestExecuter.Execute(() => _notificationAppService.SetNotificationAsRead(new EntityDto<Guid>(notification.Id)), () =>
            {
                notification.State = UserNotificationState.Read;
                return Task.CompletedTask;
            });
        }
    }
}
