/*
 * Maps IMyGroupsDetailAppService onto api/services/app/MyGroupsDetail/{method}. Single ids are
 * wrapped in anonymous objects: as query parameters for GETs and as JSON bodies for POSTs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyMyGroupsDetailAppService : ProxyAppServiceBase, IMyGroupsDetailAppService
    {
        public Task<GetGroupForMyGroupsOutputDto> GetGroupForMyGroups(long groupId) => GetAsync<GetGroupForMyGroupsOutputDto>("GetGroupForMyGroups", new { groupId });

        /// <summary>
        /// The list is posted as a JSON array body.
        /// </summary>
        public Task AssessInactiveUser(List<MyGroupApproveDto> input) => PostAsync("AssessInactiveUser", input);

        /// <summary>
        /// A POST whose body is {"groupId": …}; its result is the new code string.
        /// </summary>
        public Task<string> GetNewGroupCode(long groupId) => PostAsync<string>("GetNewGroupCode", new { groupId });

        public Task EmailGroupCodeLetterToUser(long groupId) => PostAsync("EmailGroupCodeLetterToUser", new { groupId });

        public Task<GetUserForEditOutputDto> GetUserForEdit(long userId) => GetAsync<GetUserForEditOutputDto>("GetUserForEdit", new { userId });

        public Task ChangeGroupRelationsForUser(ChangeGroupRelationsForUserDto input) => PostAsync("ChangeGroupRelationsForUser", input);
    }
}
