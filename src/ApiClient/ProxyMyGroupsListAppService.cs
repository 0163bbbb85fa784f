using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyMyGroupsListAppService : ProxyAppServiceBase, IMyGroupsListAppService
    {
        public Task<GetMyGroupsMetadataOutputDto> GetMetadata() => GetAsync<GetMyGroupsMetadataOutputDto>("GetMetadata");

        public Task<MyGroupBadgeCountDto> GetGroupBadgeCount() => GetAsync<MyGroupBadgeCountDto>("GetGroupBadgeCount");

        /// <summary>
        /// With a null Id, no query parameter is sent at all, because null values are skipped.
        /// </summary>
        public Task<GetCreateGroupMetadataOutputDto> GetCreateGroupMetadata(EntityDto<long?> input) => GetAsync<GetCreateGroupMetadataOutputDto>("GetCreateGroupMetadata", input);

        public Task<CreateGroupOutputDto> CreateGroup(CreateOrUpdateGroupInput input) => PostAsync<CreateGroupOutputDto>("CreateGroup", input);
    }
}
