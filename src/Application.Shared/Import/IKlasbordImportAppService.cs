using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;

namespace Ralvavik.Belnetix.Import
{
    public interface IKlasbordImportAppService : IApplicationService
    {
        Task<string> GetBelnetixGroupName(long groupId);

        Task<List<ImportGroupDto>> GetGroupsFromKlasbord(string emailAddress, string password);

        Task<ImportFromKlasbordOutputDto> ImportFromKlasbord(ImportFromKlasbordDto input);

        /// <summary>
        /// Called by the app over plain HTTP, with a longer timeout.
        /// </summary>
        Task ImportFromKlasbordMatchUsersAndGroups(ImportFromKlasbordInputDto input);
    }
}
