/*
 * Client-side ITimelineAppService in which every method is a one-line forwarder. Each passes an
 * action name, equal to its own method name, and its input to one of the inherited GetAsync,
 * PostAsync, PutAsync or DeleteAsync helpers, typed by the result it expects. Reads go through
 * GetAsync and changes through the other three. No state is kept here: how names and inputs reach
 * the server lies entirely in ProxyAppServiceBase.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using Ralvavik.Belnetix.Timeline;
using Ralvavik.Belnetix.Timeline.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyTimelineAppService : ProxyAppServiceBase, ITimelineAppService
    {
        public Task<GetMetadataForTimelineOutputDto> GetMetadataForTimeline() => GetAsync<GetMetadataForTimelineOutputDto>("GetMetadataForTimeline");

        public Task<GetPagedTimelinePostsOutputDto> GetPostsForTimelineList(GetPostsForTimelineInputDto input) => GetAsync<GetPagedTimelinePostsOutputDto>("GetPostsForTimelineList", input);

        public Task<GetPostOutputDto> GetIndividualPost(GetIndividualPostInputDto input) => GetAsync<GetPostOutputDto>("GetIndividualPost", input);

        public Task<int> ToggleLikePost(EntityDto<long> input) => PostAsync<int>("ToggleLikePost", input);

        /// <summary>
        /// The bare id is wrapped in an anonymous object, so the payload carries it under the
        /// property name postId and not as a loose value.
        /// </summary>
        public Task PublishConceptPost(long postId) => PostAsync("PublishConceptPost", new { postId });

        public Task<List<GetGroupDto>> GetGroupsWithPostPermission() => GetAsync<List<GetGroupDto>>("GetGroupsWithPostPermission");

        public Task<GetMetaDataOutputDto> GetMetaData() => GetAsync<GetMetaDataOutputDto>("GetMetaData");

        /// <summary>
        /// The list of group ids is the whole payload, with no wrapping object around it.
        /// </summary>
        public Task<List<GroupUsersPrivacyConsentsOverviewDto>> SendPrivacyConsentsOverview(List<EntityDto<long>> groupIds) => PostAsync<List<GroupUsersPrivacyConsentsOverviewDto>>("SendPrivacyConsentsOverview", groupIds);

        /// <summary>
        /// The result type is a nullable long, so callers must handle a null id coming back.
        /// </summary>
        public Task<long?> CreateOrUpdatePost(CreateOrUpdatePostDto input) => PostAsync<long?>("CreateOrUpdatePost", input);

        public Task UpdateAndPublishConceptPost(CreateOrUpdatePostDto input) => PutAsync("UpdateAndPublishConceptPost", input);

        public Task RemovePost(EntityDto<long> input) => DeleteAsync("RemovePost", input);

        public Task<GetCommentsOutputDto> CreateComment(CreateCommentDto input) => PostAsync<GetCommentsOutputDto>("CreateComment", input);

        public Task<GetCommentsOutputDto> GetAllComments(EntityDto<long> input) => GetAsync<GetCommentsOutputDto>("GetAllComments", input);

        public Task UpdateComment(UpdateCommentDto input) => PutAsync("UpdateComment", input);

        public Task RemoveComment(EntityDto<long> input) => DeleteAsync("RemoveComment", input);

        public Task<GetPostSignUpRequestOutputDto> CreateOrUpdateUserToSignUpRequest(GetUserToSignUpRequestOutputDto input) => PostAsync<GetPostSignUpRequestOutputDto>("CreateOrUpdateUserToSignUpRequest", input);

        /// <summary>
        /// Uses the same anonymous-object wrapping as PublishConceptPost, here on a GetAsync read.
        /// </summary>
        public Task<List<GetPostSignUpRequestOverviewOutputDto>> GetSignUpRequestsOverview(long postId) => GetAsync<List<GetPostSignUpRequestOverviewOutputDto>>("GetSignUpRequestsOverview", new { postId });
    }
}
