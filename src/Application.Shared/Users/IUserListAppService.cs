using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Authorization.Users.Dto;

namespace Ralvavik.Belnetix.Users
{
    public interface IUserListAppService : IApplicationService
    {
        /// <summary>
        /// Staff who signed up themselves and wait for approval.
        /// </summary>
        Task<List<PendingSelfRegisteredUserListDto>> GetPendingSelfRegisteredUsers();

        /// <summary>
        /// Approves or rejects each user after its IsApproved.
        /// </summary>
        Task AssessStartWithDcUser(List<PendingSelfRegisteredUserListDto> input);

        /// <summary>
        /// One page of the users of the current school, ordered by name.
        /// </summary>
        Task<PagedResultDto<UserListDto>> GetUsers(PagedResultRequestDto input);
    }
}
