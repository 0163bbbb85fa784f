using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.MultiTenancy.Dto;

namespace Ralvavik.Belnetix.MultiTenancy
{
    public interface ITenantAppService : IApplicationService
    {
        /// <summary>
        /// One page of the schools where the current user's e-mail address has an account,
        /// ordered by name.
        /// </summary>
        Task<PagedResultDto<TenantListDto>> GetTenants(PagedResultRequestDto input);
    }
}
