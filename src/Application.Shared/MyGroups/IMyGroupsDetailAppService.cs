/*
 * Contract for one group's detail screen. It loads the group, decides on pending members, renews
 * or emails the group code, and reads or changes one user's group relations. GetUserForEdit and
 * ChangeGroupRelationsForUser pair as the read and the write.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.MyGroups.Dto;

namespace Ralvavik.Belnetix.MyGroups
{
    public interface IMyGroupsDetailAppService : IApplicationService
    {
        Task<GetGroupForMyGroupsOutputDto> GetGroupForMyGroups(long groupId);

        Task AssessInactiveUser(List<MyGroupApproveDto> input);

        /// <summary>
        /// Returns the new group code.
        /// </summary>
        Task<string> GetNewGroupCode(long groupId);

        Task EmailGroupCodeLetterToUser(long groupId);

        Task<GetUserForEditOutputDto> GetUserForEdit(long userId);

        Task ChangeGroupRelationsForUser(ChangeGroupRelationsForUserDto input);
    }
}
