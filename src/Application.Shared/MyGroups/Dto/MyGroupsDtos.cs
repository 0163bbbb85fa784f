/*
 * Contracts for the My Groups screens. They carry the group list with the user's rights, badge
 * counts, and one group's students, members, admins, teachers and pending members. They also carry
 * approval decisions, role and relation editing per user, and the group-code letter request.
 */
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Groups.Dto;

namespace Ralvavik.Belnetix.MyGroups.Dto
{
    public enum GroupType
    {
        /// <summary>
        /// A class: the value 1 that CreateOrUpdateGroupInput.GroupType sends for it.
        /// </summary>
        Commercial = 1
    }

    public class GetMyGroupsMetadataOutputDto
    {
        public List<TeacherGroupsListDto> Groups { get; set; }

        public bool AllowCreateGroup { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsStaff { get; set; }
    }

    public class TeacherGroupsListDto : EntityDto<long>
    {
        public string Name { get; set; }

        public GroupType GroupType { get; set; }

        public string UserRoleName { get; set; }

        public bool IsTeacherOrGroupAdmin { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// A separate flag from IsActive; the two are distinct values and must not be merged.
        /// </summary>
        public bool GroupIsActive { get; set; }

        public int ApplicantsCount { get; set; }
    }

    public class MyGroupBadgeCountDto
    {
        public bool IsGroupAdminOrTeacher { get; set; }

        public int BadgeCount { get; set; }
    }

    public class GetGroupForMyGroupsOutputDto
    {
        public string CurrentGroupName { get; set; }

        public string GroupCode { get; set; }

        public bool IsClassGroup { get; set; }

        public List<TeacherGroupsStudentsOutputDto> StudentData { get; set; }

        /// <summary>
        /// Sent as a string, not a number.
        /// </summary>
        public string StudentCount { get; set; }

        public List<GroupUserDto> MemberData { get; set; }

        public List<GroupUserDto> GroupAdminData { get; set; }

        public List<GroupUserDto> TeacherData { get; set; }

        /// <summary>
        /// Members waiting for approval; MyGroupApproveDto carries the decision for each one.
        /// </summary>
        public List<GroupUserDto> MembersToApprove { get; set; }
    }

    public class TeacherGroupsStudentsOutputDto : EntityDto<long>
    {
        public string FullName { get; set; }

        public List<string> CarerNames { get; set; }
    }

    /// <summary>
    /// One approval decision for a user in a group, sent in a list to AssessInactiveUser.
    /// </summary>
    public class MyGroupApproveDto
    {
        public long GroupId { get; set; }

        public long UserId { get; set; }

        public bool IsApproved { get; set; }
    }

    public class MyGroupUserDetailDto
    {
        public long GroupId { get; set; }

        public bool IsClassGroup { get; set; }

        public string Title { get; set; }

        public bool IsStudentOverview { get; set; }

        /// <summary>
        /// Which relation this detail view lists, as a UserToGroupRelation value.
        /// </summary>
        public UserToGroupRelation UserToGroupRelation { get; set; }

        /// <summary>
        /// Both lists exist on the same type; IsStudentOverview says which kind of overview this
        /// is.
        /// </summary>
        public List<TeacherGroupsStudentsOutputDto> Students { get; set; }

        public List<GroupUserDto> Members { get; set; }
    }

    public class MyGroupUserRolesDto
    {
        public long GroupId { get; set; }

        public bool IsClassGroup { get; set; }

        public GroupUserDto User { get; set; }
    }

    public class GetUserForEditOutputDto
    {
        public List<UserForEditGroupDto> Groups { get; set; }

        public List<UserForEditRoleDto> Roles { get; set; }
    }

    public class UserForEditGroupDto
    {
        public long GroupId { get; set; }

        /// <summary>
        /// A <see cref="UserToGroupRelation"/> value.
        /// </summary>
        public int RelationId { get; set; }

        /// <summary>
        /// True when the relation follows from the user's roles rather than a manual choice.
        /// </summary>
        public bool Automatic { get; set; }
    }

    /// <summary>
    /// Carries no role id or name, only the three flags per role.
    /// </summary>
    public class UserForEditRoleDto
    {
        public bool IsAssigned { get; set; }

        public bool IsStaffRole { get; set; }

        public bool IsStudentRole { get; set; }
    }

    public class ChangeGroupRelationsForUserDto
    {
        public long GroupId { get; set; }

        public long UserId { get; set; }

        /// <summary>
        /// Uses the enum itself, while UserForEditGroupDto.RelationId stores the same relation as
        /// an int.
        /// </summary>
        public List<UserToGroupRelation> Relations { get; set; }
    }

    /// <summary>
    /// Names a group and an email address for the group-code letter.
    /// </summary>
    public class PrintGroupCodeModalDto
    {
        public long GroupId { get; set; }

        public string UserEmail { get; set; }
    }
}
