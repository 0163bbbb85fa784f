/*
 * Holds the display data for one group notification: its text, icon, colour, group and affected
 * users. Only IsVisible raises change notifications.
 */
using System.Collections.Generic;
using Ralvavik.Belnetix.Timeline.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.Timeline
{
    public class GroupNotificationModel : ExtendedBindableObject
    {
        private bool _isVisible;

        public string Icon { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string ButtonText { get; set; }

        public long GroupId { get; set; }

        public string GroupName { get; set; }

        public int UserCount { get; set; }

        public List<long> UserIds { get; set; }

        public Color Color { get; set; }

        public TimelineGroupNotificationType NotificationType { get; set; }

        /// <summary>
        /// The other properties are plain auto-properties, so set them before binding. IsVisible
        /// notifies on every assignment, even when the value does not change.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }
    }
}
