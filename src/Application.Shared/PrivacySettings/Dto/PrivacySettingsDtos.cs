using System.Collections.Generic;

namespace Ralvavik.Belnetix.PrivacySettings.Dto
{
    public enum PrivacyQuestionType
    {
        SchoolWapps
    }

    public class UserPrivacySettingsDto
    {
        public PrivacyQuestionType PrivacyQuestionType { get; set; }

        /// <summary>
        /// Null while the question is unanswered.
        /// </summary>
        public bool? Selected { get; set; }
    }

    /// <summary>
    /// UserId is the current user's own id or the id of one of the user's children.
    /// </summary>
    public class UpdatePrivacySettingsInput
    {
        public long UserId { get; set; }

        public List<UserPrivacySettingsDto> Settings { get; set; }
    }
}
