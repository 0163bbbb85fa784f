using Abp.Dependency;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Handlers
{
    /// <summary>
    /// Passes what arriving push notifications carry on to the pages.
    /// </summary>
    public class NotificationHandlers : ISingletonDependency
    {
        /// <summary>
        /// Sends the new number of group requests waiting for the user; the side menu shows it on
        /// its group item and hides the badge at zero.
        /// </summary>
        public void UpdateGroupBadgeCount(int badgeCount)
        {
            MessagingCenter.Send(this, MessagingCenterKeys.GroupBadgeCountUpdated, badgeCount);
        }
    }
}
