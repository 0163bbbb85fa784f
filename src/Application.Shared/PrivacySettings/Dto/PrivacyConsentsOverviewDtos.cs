/*
 * Consent answers grouped per group: each group lists its members' names, their relation and two
 * nullable consent answers. SendPrivacyConsentsOverview returns a list of these groups.
 */
using System.Collections.Generic;

namespace Ralvavik.Belnetix.PrivacySettings.Dto
{
    public class GroupUsersPrivacyConsentsOverviewDto
    {
        public long GroupId { get; set; }

        public string GroupName { get; set; }

        public bool IsVisible { get; set; }

        public List<UserPrivacyConsentOverviewDto> UserConsents { get; set; }
    }

    public class UserPrivacyConsentOverviewDto
    {
        public string FullName { get; set; }

        public string Relation { get; set; }

        /// <summary>
        /// Null when the carer has not answered.
        /// </summary>
        public bool? ShowOnPortalConsent { get; set; }

        /// <summary>
        /// Null here also means no answer, kept apart from an explicit false.
        /// </summary>
        public bool? ShowOnWebsiteConsent { get; set; }
    }
}
