/*
 * Defines the shapes the group screens exchange with the server: metadata to fill a create or edit
 * form, the input that form sends, and the reply carrying the created group's Id and IsActive
 * flag.
 */
using System.Collections.Generic;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Groups.Dto
{
    /// <summary>
    /// Each relation has an explicit number, so the values sent stay the same even if members are
    /// reordered.
    /// </summary>
    public enum UserToGroupRelation
    {
        Member = 0,
        Student = 1,
        Teacher = 2,
        GroupAdmin = 3
    }

    public class GroupUserDto : EntityDto<long>
    {
        public string FullName { get; set; }

        /// <summary>
        /// Null until an applicant has been assessed.
        /// </summary>
        public bool? IsApproved { get; set; }
    }

    public class GetCreateGroupMetadataOutputDto
    {
        public string GroupName { get; set; }

        public List<ComboboxItemDto> GroupTypes { get; set; }

        /// <summary>
        /// Value "-1" stands for no school year.
        /// </summary>
        public List<ComboboxItemDto> Schoolyears { get; set; }
    }

    public class CreateOrUpdateGroupInput
    {
        public long? Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 1 for a class.
        /// </summary>
        public int GroupType { get; set; }

        public int SchoolyearId { get; set; }
    }

    public class CreateGroupOutputDto : EntityDto<long>
    {
        public bool IsActive { get; set; }
    }
}
