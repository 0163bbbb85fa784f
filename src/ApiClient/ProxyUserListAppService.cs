/*
 * Client-side IUserListAppService. It reads pending self-registered users and paged users through
 * GetAsync, and posts pending users back through PostAsync under AssessStartWithDcUser.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Authorization.Users.Dto;
using Ralvavik.Belnetix.Users;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyUserListAppService : ProxyAppServiceBase, IUserListAppService
    {
        public Task<List<PendingSelfRegisteredUserListDto>> GetPendingSelfRegisteredUsers() => GetAsync<List<PendingSelfRegisteredUserListDto>>("GetPendingSelfRegisteredUsers");

        /// <summary>
        /// Sends back the same DTO type that GetPendingSelfRegisteredUsers returns, as one whole
        /// list.
        /// </summary>
        public Task AssessStartWithDcUser(List<PendingSelfRegisteredUserListDto> input) => PostAsync("AssessStartWithDcUser", input);

        public Task<PagedResultDto<UserListDto>> GetUsers(PagedResultRequestDto input) => GetAsync<PagedResultDto<UserListDto>>("GetUsers", input);
    }
}
