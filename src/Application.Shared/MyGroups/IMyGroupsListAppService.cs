using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.MyGroups.Dto;

namespace Ralvavik.Belnetix.MyGroups
{
    public interface IMyGroupsListAppService : IApplicationService
    {
        Task<GetMyGroupsMetadataOutputDto> GetMetadata();

        Task<MyGroupBadgeCountDto> GetGroupBadgeCount();

        /// <summary>
        /// The id is the group to edit, or null for a new group.
        /// </summary>
        Task<GetCreateGroupMetadataOutputDto> GetCreateGroupMetadata(EntityDto<long?> input);

        Task<CreateGroupOutputDto> CreateGroup(CreateOrUpdateGroupInput input);
    }
}
