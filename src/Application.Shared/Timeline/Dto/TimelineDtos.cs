/*
 * Data carriers for the timeline: metadata and feature flags, paged and single posts with media,
 * likes, comments and sign-up requests, the input for saving posts and comments, and the sign-up
 * overview. ITimelineAppService takes and returns these types. None of the list fields is
 * initialized here, so each stays null until set.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.FlashMessages.Dto;
using Ralvavik.Belnetix.Posts.Dto;

namespace Ralvavik.Belnetix.Timeline.Dto
{
    /// <summary>
    /// Returned by GetMetadataForTimeline. FlashMessage goes with HasNewFlashMessage, and
    /// ConceptPostFeatureEnabled appears both here and on GetMetaDataOutputDto.
    /// </summary>
    public class GetMetadataForTimelineOutputDto
    {
        public List<GetGroupDto> GroupList { get; set; }

        public bool CanCreateOrEditPost { get; set; }

        public bool HasNewFlashMessage { get; set; }

        public FlashMessageDto FlashMessage { get; set; }

        public List<TimelineGroupNotification> TimelineGroupNotifications { get; set; }

        public bool ConceptPostFeatureEnabled { get; set; }
    }

    public class GetMetaDataOutputDto
    {
        public bool TenantHasIntegratedWebsite { get; set; }

        public bool TimelineWebsiteIntegrationIsEnabled { get; set; }

        public bool UrgentPostFeatureEnabled { get; set; }

        public bool SignupRequestFeatureEnabled { get; set; }

        public bool PrivacyFeatureIsEnabled { get; set; }

        public bool VideoForTimelineFeatureIsEnabled { get; set; }

        /// <summary>
        /// Both byte counts are int, so neither can hold more than 2,147,483,647 bytes, just under
        /// 2 GiB.
        /// </summary>
        public int CurrentAmountOfVideoBytesThisWeek { get; set; }

        public int MaxAmountVideoBytesFeature { get; set; }

        public bool TimelineReactionsStandardOn { get; set; }

        public bool ConceptPostFeatureEnabled { get; set; }
    }

    /// <summary>
    /// One group, used in GroupList, in PostToGroups and in the result of
    /// GetGroupsWithPostPermission; its long Id comes from EntityDto&lt;long&gt;.
    /// </summary>
    public class GetGroupDto : EntityDto<long>
    {
        public string GroupName { get; set; }

        public bool Selected { get; set; }

        public bool HasPrivacyObjections { get; set; }
    }

    public class TimelineGroupNotification
    {
        public long GroupId { get; set; }

        public string GroupName { get; set; }

        public TimelineGroupNotificationType NotificationType { get; set; }

        public int UserCount { get; set; }

        /// <summary>
        /// UserCount and UserIds are separate fields; nothing here keeps the count equal to the
        /// list length.
        /// </summary>
        public List<long> UserIds { get; set; }
    }

    /// <summary>
    /// The members take 0, 1 and 2 from their order, so inserting one between them renumbers the
    /// ones after it.
    /// </summary>
    public enum TimelineGroupNotificationType
    {
        RequestPending,
        RequestApproved,
        RequestDeclined
    }

    public enum PostFilterType
    {
        /// <summary>
        /// The only member, 0, is also the default, so an input that never sets PostFilterType
        /// carries None.
        /// </summary>
        None
    }

    /// <summary>
    /// Input to GetPostsForTimelineList. GroupId and TimeOfPostingOfOldestPostInList are null and
    /// MaxResultCount is 0 unless the caller sets them.
    /// </summary>
    public class GetPostsForTimelineInputDto
    {
        public long? GroupId { get; set; }

        public int MaxResultCount { get; set; }

        public DateTime? TimeOfPostingOfOldestPostInList { get; set; }

        public PostFilterType PostFilterType { get; set; }

        public string SearchQuery { get; set; }

        public bool IncludeVideos { get; set; }

        public bool ShowConceptPosts { get; set; }
    }

    public class GetPagedTimelinePostsOutputDto
    {
        public List<GetPostForListOutputDto> Posts { get; set; }
    }

    /// <summary>
    /// One post in a list. Media come as attachment items, while file attachments, sign-up requests
    /// and likes arrive only as counts.
    /// </summary>
    public class GetPostForListOutputDto : EntityDto<long>
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public string AuthorProfilePicture { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime? PublishTime { get; set; }

        public bool IsConcept { get; set; }

        public List<string> GroupNames { get; set; }

        public List<GetAttachmentOutputDto> Media { get; set; }

        public int AmountOfFileAttachments { get; set; }

        public int AmountOfSignUpRequests { get; set; }

        public int AmountOfLikes { get; set; }

        public bool IsLiked { get; set; }
    }

    /// <summary>
    /// Input to GetIndividualPost; the post is named by EntityId rather than by an Id from
    /// EntityDto.
    /// </summary>
    public class GetIndividualPostInputDto
    {
        public long EntityId { get; set; }

        public bool IncludeVideos { get; set; }

        public bool UseNewWayOfGetAttachment { get; set; }
    }

    /// <summary>
    /// Returned by GetIndividualPost with the full detail. Media and Files are separate lists of
    /// the same attachment type, and TotalAmountOfComments is a count kept apart from the Comments
    /// list.
    /// </summary>
    public class GetPostOutputDto : EntityDto<long>
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public bool IsConcept { get; set; }

        public bool IsUrgent { get; set; }

        public bool ShowOnIntegratedWebsite { get; set; }

        public bool CommentsEnabled { get; set; }

        public bool Editable { get; set; }

        public List<GetGroupDto> PostToGroups { get; set; }

        public int AmountOfLikes { get; set; }

        public bool IsLiked { get; set; }

        public List<GetUserToLikeOutputDto> UserToPostLikes { get; set; }

        public int TotalAmountOfComments { get; set; }

        public string AuthorProfilePicture { get; set; }

        public List<GetAttachmentOutputDto> Media { get; set; }

        public List<GetAttachmentOutputDto> Files { get; set; }

        public List<CommentDto> Comments { get; set; }

        public List<GetPostSignUpRequestOutputDto> SignUpRequests { get; set; }
    }

    public class GetUserToLikeOutputDto
    {
        public string FullName { get; set; }

        public string ProfilePicture { get; set; }
    }

    /// <summary>
    /// Input to CreateOrUpdatePost and UpdateAndPublishConceptPost. Id comes from
    /// EntityDto&lt;long&gt; and is 0 when unset, and Attachments reuse the attachment output type.
    /// </summary>
    public class CreateOrUpdatePostDto : EntityDto<long>
    {
        public string Title { get; set; }

        public string Content { get; set; }

        public List<long> GroupIds { get; set; }

        public bool IsUrgent { get; set; }

        public bool IsConcept { get; set; }

        public bool CommentsEnabled { get; set; }

        public bool ShowOnIntegratedWebsite { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public List<GetAttachmentOutputDto> Attachments { get; set; }

        public bool UseNewWayOfGetAttachment { get; set; }

        public List<SignUpRequestDto> SignUpRequests { get; set; }
    }

    /// <summary>
    /// One sign-up request in a post being saved. Id and MaximumSignUps are nullable, and Request
    /// and Share are virtual, so a derived type can override them.
    /// </summary>
    public class SignUpRequestDto
    {
        public long? Id { get; set; }

        public virtual string Request { get; set; }

        public int? MaximumSignUps { get; set; }

        public virtual bool Share { get; set; }
    }

    /// <summary>
    /// Returned by CreateOrUpdateUserToSignUpRequest and listed in GetPostOutputDto.SignUpRequests.
    /// </summary>
    public class GetPostSignUpRequestOutputDto
    {
        public long? Id { get; set; }

        public string Request { get; set; }

        public int? MaximumSignUps { get; set; }

        public bool Share { get; set; }

        /// <summary>
        /// The user's answer: 1 yes, 2 no, 3 maybe; null when not answered.
        /// </summary>
        public int? Choice { get; set; }

        public int? SignUpsAmount { get; set; }

        /// <summary>
        /// Null when there is no limit.
        /// </summary>
        public int? SignUpsLeft { get; set; }

        public bool MaximumReachedDuringSignUp { get; set; }
    }

    /// <summary>
    /// Despite the Output in its name, this is the input of CreateOrUpdateUserToSignUpRequest. Its
    /// Choice is a plain int, so it always carries a value, unlike the nullable Choice that comes
    /// back.
    /// </summary>
    public class GetUserToSignUpRequestOutputDto
    {
        public long RequestId { get; set; }

        public int Choice { get; set; }
    }

    /// <summary>
    /// One request in the list from GetSignUpRequestsOverview, with yes, no and maybe counts and
    /// each response. The counts are their own fields and are not computed from Responses here.
    /// </summary>
    public class GetPostSignUpRequestOverviewOutputDto : EntityDto<long>
    {
        public string Request { get; set; }

        public int CountYes { get; set; }

        public int CountNo { get; set; }

        public int CountMayBe { get; set; }

        public List<GetPostSignUpRequestOverviewResponseDto> Responses { get; set; }
    }

    /// <summary>
    /// One response in the overview, with the Parent text, contact details, a list of Children
    /// names and the chosen answer as a plain int.
    /// </summary>
    public class GetPostSignUpRequestOverviewResponseDto
    {
        public string Parent { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public List<string> Children { get; set; }

        public int Choice { get; set; }
    }

    public class CreateCommentDto
    {
        public long PostId { get; set; }

        public string Content { get; set; }
    }

    public class UpdateCommentDto : EntityDto<long>
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// Returned by CreateComment and GetAllComments; AmountsOfComments is a count kept apart from
    /// the Comments list.
    /// </summary>
    public class GetCommentsOutputDto
    {
        public List<CommentDto> Comments { get; set; }

        public int AmountsOfComments { get; set; }
    }
}
