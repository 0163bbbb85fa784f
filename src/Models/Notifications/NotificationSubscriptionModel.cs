/*
 * Bindable notification-subscription row. It holds the subscription flag, the internal and display
 * names, and the email and push preferences. Each of the five setters stores its field and then
 * calls RaisePropertyChanged with the property's own name, even when the value is unchanged.
 */
using System.ComponentModel;
using Ralvavik.Belnetix.Authorization.Users.Dto;

namespace Ralvavik.Belnetix.Models.Notifications
{
    public class NotificationSubscriptionModel : INotifyPropertyChanged
    {
        private bool _isSubscribed;
        private string _displayName;
        private string _name;
        private bool _receiveEmailNotification;
        private bool _receivePushNotification;

        public bool IsSubscribed
        {
            get => _isSubscribed;
            set
            {
                _isSubscribed = value;
                RaisePropertyChanged(nameof(IsSubscribed));
            }

        }

        public string DisplayName
        {
            get => _displayName;
            set { _displayName = value;
                RaisePropertyChanged(nameof(DisplayName));
            }
            
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The event carries the plural property name, not the singular field name, so bindings
        /// must use ReceiveEmailNotifications.
        /// </summary>
        public bool ReceiveEmailNotifications
        {
            get => _receiveEmailNotification;
            set
            {
                _receiveEmailNotification = value;
                RaisePropertyChanged(nameof(ReceiveEmailNotifications));
            }
        }

        public bool ReceivePushNotifications
        {
            get => _receivePushNotification;
            set
            {
                _receivePushNotification = value;
                RaisePropertyChanged(nameof(ReceivePushNotifications));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Has no CallerMemberName default, so every caller must pass the property name itself.
        /// </summary>
        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
