/*
 * Holds the tenant the client talks to and the signed-in user's data. AbpApiClient reads only
 * CurrentTenant, sending its TenantId as the tenant header when a call names no tenant.
 */
using Abp.Web.Models.AbpUserConfiguration;
using Ralvavik.Belnetix.Sessions.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public interface IApplicationContext
    {
        TenantInformation CurrentTenant { get; }

        AbpUserConfigurationDto Configuration { get; set; }

        GetCurrentLoginInformationsOutput LoginInfo { get; }

        void SetAsHost();

        void SetAsTenant(string tenancyName, int tenantId);

        void SetLoginInfo(GetCurrentLoginInformationsOutput loginInfo);

        void Load(GetCurrentLoginInformationsOutput loginInfo);

        void ClearLoginInfo();
    }
}
