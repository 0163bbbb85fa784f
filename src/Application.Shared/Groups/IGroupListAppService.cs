/*
 * Lists inactive groups and takes rows of the same type back to assess their creation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.Groups.Dto;

namespace Ralvavik.Belnetix.Groups
{
    public interface IGroupListAppService : IApplicationService
    {
        Task<List<InactiveGroupListDto>> GetInactiveGroups();

        Task AssessCreateGroup(List<InactiveGroupListDto> input);
    }
}
