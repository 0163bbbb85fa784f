/*
 * Maps IKlasbordImportAppService onto api/services/app/KlasbordImport/{method}. The two lookups
 * are GETs whose arguments, wrapped in anonymous objects, become query parameters. The two imports
 * are JSON POSTs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Import;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyKlasbordImportAppService : ProxyAppServiceBase, IKlasbordImportAppService
    {
        public Task<string> GetBelnetixGroupName(long groupId) => GetAsync<string>("GetBelnetixGroupName", new { groupId });

        /// <summary>
        /// Both arguments are sent as query parameters escaped with Uri.EscapeDataString.
        /// </summary>
        public Task<List<ImportGroupDto>> GetGroupsFromKlasbord(string emailAddress, string password) => GetAsync<List<ImportGroupDto>>("GetGroupsFromKlasbord", new { emailAddress, password });

        public Task<ImportFromKlasbordOutputDto> ImportFromKlasbord(ImportFromKlasbordDto input) => PostAsync<ImportFromKlasbordOutputDto>("ImportFromKlasbord", input);

        public Task ImportFromKlasbordMatchUsersAndGroups(ImportFromKlasbordInputDto input) => PostAsync("ImportFromKlasbordMatchUsersAndGroups", input);
    }
}
