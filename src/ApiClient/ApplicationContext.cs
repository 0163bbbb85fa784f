using Abp.Dependency;
using Abp.Web.Models.AbpUserConfiguration;
using Ralvavik.Belnetix.Sessions.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    /// <summary>
    /// The school (tenant) the app talks to, the signed-in user and the user configuration.
    /// </summary>
    public class ApplicationContext : IApplicationContext, ISingletonDependency
    {
        public TenantInformation CurrentTenant { get; private set; }

        public AbpUserConfigurationDto Configuration { get; set; }

        public GetCurrentLoginInformationsOutput LoginInfo { get; private set; }

        public void SetAsHost()
        {
            CurrentTenant = null;
        }

        public void SetAsTenant(string tenancyName, int tenantId)
        {
            CurrentTenant = new TenantInformation(tenancyName, tenantId);
        }

        public void SetLoginInfo(GetCurrentLoginInformationsOutput loginInfo)
        {
            Load(loginInfo);
        }

        /// <summary>
        /// The tenant follows the login info, so a stored account talks to its own school.
        /// </summary>
        public void Load(GetCurrentLoginInformationsOutput loginInfo)
        {
            LoginInfo = loginInfo;
            if (loginInfo?.Tenant != null)
            {
                SetAsTenant(loginInfo.Tenant.TenancyName, loginInfo.Tenant.Id);
            }
        }

        public void ClearLoginInfo()
        {
            LoginInfo = null;
        }
    }
}
