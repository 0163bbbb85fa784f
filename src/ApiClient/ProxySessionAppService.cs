/*
 * Client-side ISessionAppService that passes the action name GetCurrentLoginInformations, with no
 * input, to the inherited GetAsync helper.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.Sessions;
using Ralvavik.Belnetix.Sessions.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxySessionAppService : ProxyAppServiceBase, ISessionAppService
    {
        public Task<GetCurrentLoginInformationsOutput> GetCurrentLoginInformations() => GetAsync<GetCurrentLoginInformationsOutput>("GetCurrentLoginInformations");
    }
}
