// Stand-in for the backend: the schools where the signed-in user's email address has an account.
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.MultiTenancy;
using Ralvavik.Belnetix.MultiTenancy.Dto;

namespace StandIn.Server
{
    public class TenantAppService : AppServiceBase, ITenantAppService
    {
        public Task<PagedResultDto<TenantListDto>> GetTenants(PagedResultRequestDto input)
        {
            var user = CurrentUser;
            var tenantIds = Store.Users
                .Where(u => u == user || (user.EmailAddress != null && string.Equals(u.EmailAddress, user.EmailAddress, StringComparison.OrdinalIgnoreCase)))
                .Select(u => u.TenantId).ToList();
            var tenants = Store.Tenants.Where(t => tenantIds.Contains(t.Id)).OrderBy(t => t.Name).ToList();
            return Task.FromResult(new PagedResultDto<TenantListDto>(tenants.Count, tenants.Skip(input.SkipCount).Take(input.MaxResultCount)
                .Select(t => new TenantListDto { Id = t.Id, TenancyName = t.TenancyName, Name = t.Name })
                .ToList()));
        }
    }
}
