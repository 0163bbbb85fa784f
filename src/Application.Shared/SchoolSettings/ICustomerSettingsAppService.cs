/*
 * Declares the calls for customer settings: whether login with Moo is active, the tenant's contact
 * details, and reading and saving the direct access and create group settings together in one
 * CreateGroupAndDirectAccessDto.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.CustomerSettings;

namespace Ralvavik.Belnetix.SchoolSettings
{
    public interface ICustomerSettingsAppService : IApplicationService
    {
        Task<bool> GetLoginWithMooActiveSetting();

        Task<TenantContactInformationDto> GetContactInformation();

        Task<CreateGroupAndDirectAccessDto> GetDirectAccessAndCreateGroupSetting();

        Task SaveDirectAccessAndCreateGroupSetting(CreateGroupAndDirectAccessDto input);
    }
}
