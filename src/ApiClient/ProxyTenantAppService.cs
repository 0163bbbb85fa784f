/*
 * Client-side ITenantAppService that passes the paging request unchanged to the inherited GetAsync
 * helper under the action name GetTenants.
 */
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.MultiTenancy;
using Ralvavik.Belnetix.MultiTenancy.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyTenantAppService : ProxyAppServiceBase, ITenantAppService
    {
        public Task<PagedResultDto<TenantListDto>> GetTenants(PagedResultRequestDto input) => GetAsync<PagedResultDto<TenantListDto>>("GetTenants", input);
    }
}
