/*
 * Declares the timeline calls a client makes: loading metadata, listing and opening posts,
 * creating, editing, publishing and removing posts, liking, commenting, privacy consent overviews
 * and sign-up requests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using Ralvavik.Belnetix.Timeline.Dto;

namespace Ralvavik.Belnetix.Timeline
{
    public interface ITimelineAppService : IApplicationService
    {
        Task<GetMetadataForTimelineOutputDto> GetMetadataForTimeline();

        Task<GetPagedTimelinePostsOutputDto> GetPostsForTimelineList(GetPostsForTimelineInputDto input);

        Task<GetPostOutputDto> GetIndividualPost(GetIndividualPostInputDto input);

        /// <summary>
        /// Returns the new number of likes.
        /// </summary>
        Task<int> ToggleLikePost(EntityDto<long> input);

        /// <summary>
        /// Takes the post id as a raw long, while RemovePost and ToggleLikePost wrap it in
        /// EntityDto&lt;long&gt;.
        /// </summary>
        Task PublishConceptPost(long postId);

        Task<List<GetGroupDto>> GetGroupsWithPostPermission();

        Task<GetMetaDataOutputDto> GetMetaData();

        /// <summary>
        /// Group ids arrive wrapped in EntityDto&lt;long&gt; items, and the answer comes back per
        /// group as GroupUsersPrivacyConsentsOverviewDto entries.
        /// </summary>
        Task<List<GroupUsersPrivacyConsentsOverviewDto>> SendPrivacyConsentsOverview(List<EntityDto<long>> groupIds);

        /// <summary>
        /// Returns the id of the saved post.
        /// </summary>
        Task<long?> CreateOrUpdatePost(CreateOrUpdatePostDto input);

        /// <summary>
        /// Takes the same input as CreateOrUpdatePost but returns nothing.
        /// </summary>
        Task UpdateAndPublishConceptPost(CreateOrUpdatePostDto input);

        Task RemovePost(EntityDto<long> input);

        Task<GetCommentsOutputDto> CreateComment(CreateCommentDto input);

        Task<GetCommentsOutputDto> GetAllComments(EntityDto<long> input);

        Task UpdateComment(UpdateCommentDto input);

        Task RemoveComment(EntityDto<long> input);

        /// <summary>
        /// Takes the user's choice for one request and returns that request as
        /// GetPostSignUpRequestOutputDto.
        /// </summary>
        Task<GetPostSignUpRequestOutputDto> CreateOrUpdateUserToSignUpRequest(GetUserToSignUpRequestOutputDto input);

        Task<List<GetPostSignUpRequestOverviewOutputDto>> GetSignUpRequestsOverview(long postId);
    }
}
