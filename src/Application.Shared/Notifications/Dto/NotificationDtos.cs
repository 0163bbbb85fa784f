/*
 * Contracts for notification settings and the current user's notification list. Settings are read
 * with a display name per entry and written back without it, since the update list holds the base
 * type. The Read field uses the ABP UserNotificationState enum.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Abp.Notifications;

namespace Ralvavik.Belnetix.Notifications.Dto
{
    public class NotificationSubscriptionDto
    {
        public string Name { get; set; }

        public bool IsSubscribed { get; set; }

        /// <summary>
        /// Email and push choices are kept per notification, beside IsSubscribed.
        /// </summary>
        public bool ReceiveEmailNotifications { get; set; }

        public bool ReceivePushNotifications { get; set; }
    }

    public class NotificationSubscriptionWithDisplayNameDto : NotificationSubscriptionDto
    {
        public string DisplayName { get; set; }
    }

    public class GetNotificationSettingsOutput
    {
        public List<NotificationSubscriptionWithDisplayNameDto> Notifications { get; set; }
    }

    public class UpdateNotificationSettingsInput
    {
        public List<NotificationSubscriptionDto> Notifications { get; set; }
    }

    /// <summary>
    /// One notification of the current user; Id is the user notification's id.
    /// </summary>
    public class MobileNotificationDataDto : EntityDto<Guid>
    {
        public string Text { get; set; }

        public DateTime CreationTime { get; set; }

        public UserNotificationState Read { get; set; }
    }
}
