/*
 * Notification DTO that can be mapped to and from MobileNotificationDataDto, with a relative-time
 * text and a bindable read state added. State reads and writes the inherited Read value, so a
 * change made through State is carried back when mapped to the DTO.
 */
using Xamarin.Essentials;
using Abp.Notifications;
using Ralvavik.Belnetix.Notifications.Dto;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Localization;
using System.ComponentModel;

namespace Ralvavik.Belnetix.Models.Notifications
{
    [AutoMapFrom(typeof(MobileNotificationDataDto))]
    [AutoMapTo(typeof(MobileNotificationDataDto))]
    public class UserNotificationModel : MobileNotificationDataDto, INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Recomputed on each read with no change event, so the shown text only updates when a
        /// binding reads it again.
        /// </summary>
        public string TimeAgo => Ralvavik.Belnetix.Helpers.MomentHelper.FromNow(CreationTime, false);


        public bool IsUnread => State == UserNotificationState.Unread;

        public UserNotificationState State
        {
            get => Read;
            set
            {
                Read = value;
                RaisePropertyChanged("State");
                // IsUnread is derived from State, so it has to be announced with it.
                RaisePropertyChanged("IsUnread");
            }
        }


        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        #endregion
    }
}
