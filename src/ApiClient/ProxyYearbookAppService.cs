/*
 * Client-side IYearbookAppService that posts user data under OpenKlasboek and returns the string
 * the PostAsync helper yields.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.Yearbook;
using Ralvavik.Belnetix.Yearbook.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyYearbookAppService : ProxyAppServiceBase, IYearbookAppService
    {
        public Task<string> OpenKlasboek(UserDataDto input) => PostAsync<string>("OpenKlasboek", input);
    }
}
