/*
 * Maps ICustomerSettingsAppService onto api/services/app/CustomerSettings/{method}. The
 * direct-access and create-group setting is read with a GET and written back by posting the same
 * DTO type.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.CustomerSettings;
using Ralvavik.Belnetix.SchoolSettings;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyCustomerSettingsAppService : ProxyAppServiceBase, ICustomerSettingsAppService
    {
        /// <summary>
        /// A missing result comes back as false, the default of bool.
        /// </summary>
        public Task<bool> GetLoginWithMooActiveSetting() => GetAsync<bool>("GetLoginWithMooActiveSetting");

        public Task<TenantContactInformationDto> GetContactInformation() => GetAsync<TenantContactInformationDto>("GetContactInformation");

        public Task<CreateGroupAndDirectAccessDto> GetDirectAccessAndCreateGroupSetting() => GetAsync<CreateGroupAndDirectAccessDto>("GetDirectAccessAndCreateGroupSetting");

        public Task SaveDirectAccessAndCreateGroupSetting(CreateGroupAndDirectAccessDto input) => PostAsync("SaveDirectAccessAndCreateGroupSetting", input);
    }
}
