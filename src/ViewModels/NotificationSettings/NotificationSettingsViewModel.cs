/*
 * Shows the user's notification types and lets them switch the subscription, push delivery and
 * email delivery of each one, then saves all of them in one request. InitializeAsync loads the
 * settings into NotificationList and derives one overall push flag from them. That flag, together
 * with whether the device is registered for notifications, decides ShowWarningNotifications, which
 * is evaluated again whenever the page appears. The toggle commands edit the models in place and
 * keep them consistent. Saving converts every model to a DTO and, when the request completes,
 * shows a toast and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Notifications;
using Ralvavik.Belnetix.Notifications;
using Ralvavik.Belnetix.Notifications.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.NotificationSettings;

namespace Ralvavik.Belnetix.ViewModels.NotificationSettings
{
    /// <summary>
    /// Notification settings view model.
    /// </summary>
    public class NotificationSettingsViewModel : XamarinViewModel
    {
        #region Private Commands
        /// <summary>
        /// Backing list for NotificationList, filled by FetchDataAsync and read by
        /// SaveNotificationSettings.
        /// </summary>
        private ObservableRangeCollection<NotificationSubscriptionModel> _notificationList = new ObservableRangeCollection<NotificationSubscriptionModel>();

        private ICommand _pageAppearingCommand;
        private ICommand _updateNotificationSettings;
        private ICommand _tapNotificationWarningCommand;
        private ICommand _goToNotificationHelpModalCommand;
        private ICommand _subscriptionToggleTappedCommand;
        private ICommand _pushNotificationToggleTappedCommand;
        private ICommand _emailNotificationToggleTappedCommand;
        #endregion

        #region Public Commands
        /// <summary>
        /// PageAppearing is synchronous, so it uses a plain Command rather than the error-tracking
        /// async command.
        /// </summary>
        public ICommand PageAppearingCommand => _pageAppearingCommand ?? (_pageAppearingCommand = new Command(PageAppearing));
        public ICommand UpdateNotificationSettings => _updateNotificationSettings ?? (_updateNotificationSettings = new AsyncCommandWithErrorTracking(SaveNotificationSettings));
        public ICommand TapNotificationWarningCommand => _tapNotificationWarningCommand ?? (_tapNotificationWarningCommand = new Command(TapNotificationWarning));
        public ICommand GoToNotificationHelpModalCommand => _goToNotificationHelpModalCommand ?? (_goToNotificationHelpModalCommand = new AsyncCommandWithErrorTracking(GoToNotificationHelpModal));
        public ICommand SubscriptionToggleTappedCommand => _subscriptionToggleTappedCommand ?? (_subscriptionToggleTappedCommand = new Command<NotificationSubscriptionModel>(SubscriptionToggleTapped));
        public ICommand PushNotificationToggleTappedCommand => _pushNotificationToggleTappedCommand ?? (_pushNotificationToggleTappedCommand = new Command<NotificationSubscriptionModel>(PushNotificationToggleTapped));
        public ICommand EmailNotificationToggleTappedCommand => _emailNotificationToggleTappedCommand ?? (_emailNotificationToggleTappedCommand = new Command<NotificationSubscriptionModel>(EmailNotificationToggleTapped));
        #endregion
        #region Public Properties
        public ObservableRangeCollection<NotificationSubscriptionModel> NotificationList
        {
            get => _notificationList;
            set => SetProperty(ref _notificationList, value);
        }

        public bool ReceivePushNotificationsProperty
        {
            get => _receivePushNotificationsProperty;
            // The warning is shown only when push delivery is wanted but the device reports that
            // it is not registered for notifications.
            set => SetProperty(ref _receivePushNotificationsProperty, value, () => { ShowWarningNotifications = _receivePushNotificationsProperty && !_notificationHelper.IsRegisteredForNotifications(); });
        }

        public bool ShowWarningNotifications
        {
            get => _showWarningNotifications;
            set => SetProperty(ref _showWarningNotifications, value);
        }
        #endregion

        #region Private Properties
        private bool _receivePushNotificationsProperty;
        private bool _showWarningNotifications;
        private readonly INotificationAppService _notificationAppService;
        private readonly INotificationHelper _notificationHelper;
        #endregion
        public NotificationSettingsViewModel(INotificationAppService notificationAppService)
        {
            _notificationAppService = notificationAppService;
            // The helper comes from the Xamarin.Forms DependencyService rather than the
            // constructor, so a platform implementation must be registered there.
            _notificationHelper = DependencyService.Get<INotificationHelper>();
        }

        public override async Task InitializeAsync(object navigationData)
        {
            await FetchDataAsync();
        }

        public Task FetchDataAsync()
        {
            return SetBusyAsync(() => WebRequestExecuter.Execute(async () => await _notificationAppService.GetNotificationSettingsNewFormat(),
                result =>
                {
                    // Entries are appended one by one to the existing collection rather than
                    // replacing it.
                    foreach (var notification in result.Notifications)
                    {
                        NotificationList.Add(new NotificationSubscriptionModel
                        {
                            DisplayName = notification.DisplayName,
                            Name = notification.Name,
                            IsSubscribed = notification.IsSubscribed,
                            ReceiveEmailNotifications = notification.ReceiveEmailNotifications,
                            ReceivePushNotifications = notification.ReceivePushNotifications
                        });
                    }

                    // True if at least one notification wants push; for example, three entries
                    // with push set to false, true and false give true, which also evaluates the
                    // warning through the property setter.
                    ReceivePushNotificationsProperty = NotificationList.Any(n => n.ReceivePushNotifications);
                    return Task.CompletedTask;
                }));
        }

        private void PageAppearing()
        {
            // Registration can change while the page is hidden, for example after
            // TapNotificationWarning, so the warning is recomputed each time the page appears.
            ShowWarningNotifications = ReceivePushNotificationsProperty && !_notificationHelper.IsRegisteredForNotifications();
        }

        private Task SaveNotificationSettings()
        {
            // Every entry is sent, whether or not it changed; DisplayName is not part of the
            // input.
            var input = new UpdateNotificationSettingsInput
            {
                Notifications = new List<NotificationSubscriptionDto>()
            };

            foreach (var notification in NotificationList)
            {
                input.Notifications.Add(new NotificationSubscriptionDto
                {
                    IsSubscribed = notification.IsSubscribed,
                    Name = notification.Name,
                    ReceiveEmailNotifications = notification.ReceiveEmailNotifications,
                    ReceivePushNotifications = notification.ReceivePushNotifications
                });
            }

            // NotificationSettingChanged is passed as the completion callback, so the toast and
            // the navigation back follow the update request.
            return SetBusyAsync(() =>
                WebRequestExecuter.Execute(() => _notificationAppService.UpdateNotificationSettingsNewFormat(input),
                    NotificationSettingChanged));
        }

        private Task NotificationSettingChanged()
        {
            UserDialogs.Instance.Toast(L.Localize("SavedSuccessfully"));
            return NavigationService.GoBackAsync();
        }

        private Task GoToNotificationHelpModal()
        {
            // Opens the test modal with no navigation data.
            return ModalService.ShowModalAsync<NotificationTestModalView>(null);
        }

        private void TapNotificationWarning()
        {
            // Only asks the helper to register; ShowWarningNotifications is not updated here, so
            // the warning stays until PageAppearing or the push property setter evaluates it
            // again.
            _notificationHelper.RegisterForNotification();
        }

        private void SubscriptionToggleTapped(NotificationSubscriptionModel input)
        {
            // Turning a subscription off also clears both delivery channels. Turning it back on
            // leaves them off, so the user must re-enable push or email separately.
            input.IsSubscribed = !input.IsSubscribed;
            if (!input.IsSubscribed)
            {
                input.ReceivePushNotifications = false;
                input.ReceiveEmailNotifications = false;
            }
        }

        private void PushNotificationToggleTapped(NotificationSubscriptionModel input)
        {
            // Enabling push forces the subscription on; disabling push leaves the subscription and
            // email setting unchanged.
            input.ReceivePushNotifications = !input.ReceivePushNotifications;
            if (input.ReceivePushNotifications)
            {
                input.IsSubscribed = true;
            }

        }

        private void EmailNotificationToggleTapped(NotificationSubscriptionModel input)
        {
            // Mirrors the push toggle: enabling email subscribes the entry, disabling it changes
            // nothing else.
            input.ReceiveEmailNotifications = !input.ReceiveEmailNotifications;
            if (input.ReceiveEmailNotifications)
            {
                input.IsSubscribed = true;
            }

        }
    }
}
