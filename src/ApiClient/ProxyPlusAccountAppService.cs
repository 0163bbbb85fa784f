/*
 * Maps IPlusAccountAppService onto api/services/app/PlusAccount/{method}. A missing check result
 * reads as false, and activation is a JSON POST.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.PlusAccount;
using Ralvavik.Belnetix.PlusAccount.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyPlusAccountAppService : ProxyAppServiceBase, IPlusAccountAppService
    {
        public Task<bool> GetDoesUserNeedPlusAccount() => GetAsync<bool>("GetDoesUserNeedPlusAccount");

        public Task ActivatePlusAccount(PlusAccountActivateDto input) => PostAsync("ActivatePlusAccount", input);
    }
}
