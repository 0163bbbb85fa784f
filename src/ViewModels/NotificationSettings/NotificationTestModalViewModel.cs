/*
 * Backs a modal for checking push delivery. It offers three commands: one sends a test push
 * through the notification service, one opens a checklist article with the system launcher, and
 * one closes the modal.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Notifications;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels.NotificationSettings
{
    /// <summary>
    /// Notification test modal view model.
    /// </summary>
    public class NotificationTestModalViewModel : XamarinViewModel
    {
        #region Private Commands
        private ICommand _sendPushNotificationTestCommand;
        private ICommand _closeModalCommand;
        private ICommand _openCheckListCommand;
        private readonly INotificationAppService _notificationAppService;
        #endregion
        #region Public Commands
        public ICommand SendPushNotificationTestCommand => _sendPushNotificationTestCommand ?? (_sendPushNotificationTestCommand = new AsyncCommandWithErrorTracking(SendPushNotificationTest));
        public ICommand CloseModalCommand => _closeModalCommand ?? (_closeModalCommand = new AsyncCommandWithErrorTracking(CloseModal));
        public ICommand OpenCheckListCommand => _openCheckListCommand ?? (_openCheckListCommand = new AsyncCommandWithErrorTracking(OpenCheckList));
        #endregion
        public NotificationTestModalViewModel(INotificationAppService notificationAppService)
        {
            _notificationAppService = notificationAppService;
        }

        private Task SendPushNotificationTest()
        {
            // The request runs with error dialogs turned off. Its completion callback waits 5000
            // milliseconds before finishing, giving the test push time to arrive before the
            // command ends.
            return SetBusyAsync(() => WebRequestExecuter.Execute(() => _notificationAppService.TestPushNotification(), () => Task.Delay(5000), showErrorsDialogs: false));
        }
        

        private Task OpenCheckList()
        {
            // Launcher hands the fixed article address to the platform, which opens it outside the
            // app.
            return Launcher.OpenAsync(new Uri("https://docs.example/article/130-checklist-pushnotificaties"));
        }

        private Task CloseModal()
        {
            // Closes the modal through the shared ModalService.
            return ModalService.CloseModalAsync();
        }
    }
}
