/*
 * Defines the message data the app and server exchange: a paged inbox query and its rows, a
 * message's detail with recipients, attachments and comments, comment and edit inputs, and the
 * recipient picker's shapes. Search returns RecipientDto hits. A saved message carries
 * UserMessageRecipientDto entries, where a group holds its member, staff and carer users, each
 * with its own selection flag.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Attachment.Dto;

namespace Ralvavik.Belnetix.Messages.Dto
{
    /// <summary>
    /// Paging comes from PagedResultRequestDto (SkipCount and MaxResultCount); the two fields here
    /// narrow the list by text and by read state.
    /// </summary>
    public class GetUserMessagesInputDto : PagedResultRequestDto
    {
        public string SearchQuery { get; set; }

        public bool ShowUnreadMessagesOnly { get; set; }
    }

    public class UserMessagesDto : EntityDto<long>
    {
        public string Title { get; set; }

        public string AuthorName { get; set; }

        public string AuthorProfilePicture { get; set; }

        public DateTime LastActivityDateTime { get; set; }

        public bool MessageRead { get; set; }

        public bool ShowMailIcon { get; set; }
    }

    public class GetMessageDetailInputDto
    {
        public long MessageId { get; set; }

        public bool UseNewWayOfGetAttachment { get; set; }
    }

    public class GetMessageDetailOutputDto
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public string AuthorName { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime? EditDate { get; set; }

        public List<UserMessageToUserOutputDto> Recipients { get; set; }

        /// <summary>
        /// Images and Files both use GetAttachmentOutputDto, whose FileType takes the FileType
        /// constants: 1 image, 2 video, 3 file.
        /// </summary>
        public List<GetAttachmentOutputDto> Images { get; set; }

        public List<GetAttachmentOutputDto> Files { get; set; }

        public List<MessageCommentsDto> MessageComments { get; set; }
    }

    public class UserMessageToUserOutputDto
    {
        public string FullName { get; set; }

        public string ProfilePicture { get; set; }

        public bool HasRead { get; set; }

        public bool CanSeeRecipientRead { get; set; }

        public bool UserHasDeletedPost { get; set; }
    }

    public class MessageCommentsDto : EntityDto<long>
    {
        public string Comment { get; set; }

        public DateTime CreationDate { get; set; }

        public bool IsOwnComment { get; set; }

        public virtual bool IsDeleted { get; set; }
    }

    public class CreateMessageCommentDto
    {
        public long MessageId { get; set; }

        public string Content { get; set; }
    }

    public class GetMessageForEditInputDto
    {
        public long MessageId { get; set; }

        public bool UseNewWayOfGetAttachment { get; set; }
    }

    public class CreateOrUpdateMessageDto
    {
        public long? Id { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public bool CommentsEnabled { get; set; }

        /// <summary>
        /// Unlike the detail output, which splits Images and Files, attachments travel here as one
        /// list.
        /// </summary>
        public List<GetAttachmentOutputDto> Attachments { get; set; }

        public List<UserMessageRecipientDto> Recipients { get; set; }
    }

    /// <summary>
    /// A search hit: a group, all groups, or a single user or pupil.
    /// </summary>
    public class RecipientDto
    {
        public string Name { get; set; }

        /// <summary>
        /// GroupId and UserId are both nullable and IsAllGroups is a separate flag, so a hit can
        /// leave either id unset.
        /// </summary>
        public long? GroupId { get; set; }

        public bool IsAllGroups { get; set; }

        public long? UserId { get; set; }

        public string ProfilePictureUrl { get; set; }

        public bool IsStudent { get; set; }

        public string StudentName { get; set; }

        public bool IsMember { get; set; }

        public bool IsStaff { get; set; }
    }

    public class GetUsersForRecipientsDto
    {
        public List<RecipientDto> Recipients { get; set; }
    }

    /// <summary>
    /// A recipient of a message as a whole: one user, or a group with its selectable users.
    /// </summary>
    public class UserMessageRecipientDto
    {
        /// <summary>
        /// The user's id; for a group the group's id negated, so that a user and a group never
        /// share an Id in one list.
        /// </summary>
        public long Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// IsGroup tells a negated group Id from a user Id: group 12 is sent as Id -12, beside user
        /// 12 as 12.
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// Number of users of the group.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Number of selected users of the group.
        /// </summary>
        public int RecipientCount { get; set; }

        /// <summary>
        /// For a group of 25 users with 3 chosen, Count is 25 and RecipientCount is 3; the lists
        /// below split the users into members, staff and carers.
        /// </summary>
        public List<MessageToUserDto> MemberRecipients { get; set; }

        public List<MessageToUserDto> StaffRecipients { get; set; }

        /// <summary>
        /// Carers come grouped per pupil: each MessageToCarersDto names one pupil and lists that
        /// pupil's carers.
        /// </summary>
        public List<MessageToCarersDto> CarerRecipients { get; set; }
    }

    public class MessageToUserDto
    {
        public string FullName { get; set; }

        public long UserId { get; set; }

        /// <summary>
        /// Each listed user has its own flag, so only part of a group can be marked.
        /// </summary>
        public bool IsSelected { get; set; }
    }

    public class MessageToCarersDto
    {
        /// <summary>
        /// The pupil whose carers these are.
        /// </summary>
        public string Name { get; set; }

        public List<MessageToUserDto> Carers { get; set; }
    }
}
