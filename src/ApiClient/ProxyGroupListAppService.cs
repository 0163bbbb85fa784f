/*
 * Maps IGroupListAppService onto api/services/app/GroupList/{method}.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Groups;
using Ralvavik.Belnetix.Groups.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyGroupListAppService : ProxyAppServiceBase, IGroupListAppService
    {
        public Task<List<InactiveGroupListDto>> GetInactiveGroups() => GetAsync<List<InactiveGroupListDto>>("GetInactiveGroups");

        /// <summary>
        /// The list is posted as a JSON array body. It could not go through a GET, whose query
        /// building needs an object.
        /// </summary>
        public Task AssessCreateGroup(List<InactiveGroupListDto> input) => PostAsync("AssessCreateGroup", input);
    }
}
