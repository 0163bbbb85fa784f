/*
 * Shared message names for MessagingCenter, so a sender and its subscribers meet on the same
 * string. The names cover list refreshes, menu and logout, files handed in from intents, file
 * selection, sign-up requests, group badges and notifications, and selection and recipient
 * changes. Some members are const and others are plain static fields; the static ones can be
 * reassigned at run time and cannot be used where C# requires a constant.
 */
namespace Ralvavik.Belnetix.ViewModels.Base
{
    public class MessagingCenterKeys
    {
        public const string UserListChanged = "UserListChanged";
        public const string TenantListChanged = "TenantListChanged";
        
        public const string MenuItemsChanged = "MenuItemsChanged";
        
        public const string GoToLogoutView = "GoToLogoutView";

        /// <summary>
        /// The three SelectedFilesFromIntent keys keep file hand-offs for timeline, feedback and
        /// messages apart, so each screen receives only its own files.
        /// </summary>
        public const string SelectedFilesFromIntentForTimeline = "SelectedFilesFromIntentForTimeline";
        public static string SelectedFilesFromIntentForFeedback = "SelectedFilesFromIntentForFeedback";
        public const string SelectedFilesFromIntentForMessages = "SelectedFilesFromIntentForMessages";

        public static string FileSelectionStarted = "FileSelectionStarted";
        public static string FileSelectionEnded = "FileSelectionEnded";
        
        public const string SaveSignUpRequest = "SaveSignUpRequest";
        public const string DeleteSignUpRequest = "DeleteSignUpRequest";

        public static string GroupNotificationsChanged = "GroupNotificationsChanged";
        public static string OrganizationAdded = "OrganizationAdded";
        public static string GroupBadgeCountMetaDataReceived = "GroupBadgeCountMetaDataReceived";
        public static string GroupBadgeCountUpdated = "GroupBadgeCountUpdated";
        public const string NotificationAmountChanged = "NotificationAmountChanged";
        /// <summary>
        /// CalendarListViewModel subscribes and unsubscribes with the literal "SelectionChanged",
        /// which equals this value.
        /// </summary>
        public const string SelectionChanged = "SelectionChanged";
        public const string RecipientsAdded = "RecipientsAdded";
        public const string RecipientsChanged = "RecipientsChanged";
        public const string ImportUsersChanged = "ImportUsersChanged";
    }
}
