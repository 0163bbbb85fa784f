/*
 * Maps IOnboardingAppService onto api/services/app/Onboarding/{method}. Lookups and checks are
 * GETs whose plain arguments are wrapped in anonymous objects and become query parameters.
 * Creating tenants and users, saving settings and registering are JSON POSTs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Onboarding;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.Organizations.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyOnboardingAppService : ProxyAppServiceBase, IOnboardingAppService
    {
        public Task<bool> GetCanCreateGroup() => GetAsync<bool>("GetCanCreateGroup");

        public Task<List<ComboboxItemDto>> GetMetaData() => GetAsync<List<ComboboxItemDto>>("GetMetaData");

        /// <summary>
        /// Example: filter "de" with organizationType 2 requests
        /// GetOrganizationsForFilter?filter=de&amp;organizationType=2. A null filter is left out
        /// and only the type is sent.
        /// </summary>
        public Task<List<ComboboxItemDto>> GetOrganizationsForFilter(string filter, int organizationType) => GetAsync<List<ComboboxItemDto>>("GetOrganizationsForFilter", new { filter, organizationType });

        public Task<OrganizationCodeValidDto> CheckSelectedOrganization(string organizationId, int organizationType) => GetAsync<OrganizationCodeValidDto>("CheckSelectedOrganization", new { organizationId, organizationType });

        public Task<string> GetOrganizationNameById(string organizationId, int organizationType) => GetAsync<string>("GetOrganizationNameById", new { organizationId, organizationType });

        public Task<CheckTenancyNameOutputDto> CheckTenancyName(string tenancyName) => GetAsync<CheckTenancyNameOutputDto>("CheckTenancyName", new { tenancyName });

        /// <summary>
        /// Both creation calls post the same DTO type and return an ActivateUserDto; only the
        /// endpoint differs.
        /// </summary>
        public Task<ActivateUserDto> CreateTenant(OrganizationCreateNewTenantDto input) => PostAsync<ActivateUserDto>("CreateTenant", input);

        public Task<ActivateUserDto> CreateNewUserExistingTenant(OrganizationCreateNewTenantDto input) => PostAsync<ActivateUserDto>("CreateNewUserExistingTenant", input);

        public Task SaveDirectAccessSetting(OnboardingDirectAccessInputDto input) => PostAsync("SaveDirectAccessSetting", input);

        public Task SaveCreateGroupSetting(OnboardingCreateGroupInputDto input) => PostAsync("SaveCreateGroupSetting", input);

        /// <summary>
        /// A missing result reads as false, the default of bool.
        /// </summary>
        public Task<bool> CheckActivationCode(string activationCode) => GetAsync<bool>("CheckActivationCode", new { activationCode });

        public Task<RegisterOnboardingUserOutputDto> RegisterOnboardingUser(OnboardingRegisterCarerDto input) => PostAsync<RegisterOnboardingUserOutputDto>("RegisterOnboardingUser", input);
    }
}
