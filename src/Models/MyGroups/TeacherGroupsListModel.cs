/*
 * Adds display values to a teacher's group card: a localized role name, an assessment flag, the
 * rule for showing applicants and an icon.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.MyGroups.Dto;

namespace Ralvavik.Belnetix.Models.MyGroups
{
    [AutoMap(typeof(TeacherGroupsListDto))]
    public class TeacherGroupsListModel : TeacherGroupsListDto, INotifyPropertyChanged
    {
        public string RoleName => L.Localize(base.UserRoleName);
        /// <summary>
        /// A group needs assessment when either the membership or the group itself is inactive.
        /// </summary>
        public bool NeedsToBeAssessed => !base.IsActive || !base.GroupIsActive;
        public bool HasApplicants => base.ApplicantsCount > 0;
        /// <summary>
        /// The count shows only for an active teacher or group admin with at least one applicant;
        /// for example, 2 applicants in an inactive group stay hidden.
        /// </summary>
        public bool ShowApplicantsCount => !NeedsToBeAssessed && IsTeacherOrGroupAdmin && HasApplicants;
        /// <summary>
        /// Commercial groups get the school icon, and every other type gets the people icon.
        /// </summary>
        public string CardIcon => GroupType == GroupType.Commercial ? "md-school" : "md-people";

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
