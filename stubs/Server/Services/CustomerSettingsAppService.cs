// Stand-in for the backend: the school's own settings.
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.CustomerSettings;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.SchoolSettings;

namespace StandIn.Server
{
    public partial class CustomerSettingsAppService : AppServiceBase, ICustomerSettingsAppService
    {
        public Task<bool> GetLoginWithMooActiveSetting()
        {
            return Task.FromResult(Store.Setting(Session.TenantId, "App.Moo.LoginActive") == "true");
        }

        /// <summary>Who may create groups and who may join the school directly.</summary>
        public Task<CreateGroupAndDirectAccessDto> GetDirectAccessAndCreateGroupSetting()
        {
            CheckPermission("Pages.Administration.Settings");
            return Task.FromResult(new CreateGroupAndDirectAccessDto
            {
                CreateGroup = new OnboardingCreateGroupInputDto { CreateGroupSetting = Setting<OnboardingCreateGroupEnum>(CreateGroupSetting) },
                DirectAccess = new OnboardingDirectAccessInputDto
                {
                    DirectAccessSetting = Setting<OnboardingDirectAccessEnum>(DirectAccessSetting),
                    SchoolDomain = Store.Setting(Session.TenantId, SchoolDomainSetting)
                }
            });
        }

        public Task SaveDirectAccessAndCreateGroupSetting(CreateGroupAndDirectAccessDto input)
        {
            CheckPermission("Pages.Administration.Settings");
            var settings = Store.Tenants.First(t => t.Id == CurrentUser.TenantId).Settings;
            settings[CreateGroupSetting] = ((int)input.CreateGroup.CreateGroupSetting).ToString();
            settings[DirectAccessSetting] = ((int)input.DirectAccess.DirectAccessSetting).ToString();
            settings[SchoolDomainSetting] = input.DirectAccess.SchoolDomain;
            return Task.CompletedTask;
        }

        public const string CreateGroupSetting = "App.Onboarding.CreateGroup";
        public const string DirectAccessSetting = "App.Onboarding.DirectAccess";
        public const string SchoolDomainSetting = "App.Onboarding.SchoolDomain";

        private TEnum Setting<TEnum>(string name) where TEnum : struct
        {
            return (TEnum)(object)int.Parse(Store.Setting(Session.TenantId, name) ?? "0");
        }

        public Task<TenantContactInformationDto> GetContactInformation()
        {
            var tenant = Store.Tenants.First(t => t.Id == CurrentUser.TenantId);
            return Task.FromResult(tenant.Contact ?? new TenantContactInformationDto());
        }
    }
}
