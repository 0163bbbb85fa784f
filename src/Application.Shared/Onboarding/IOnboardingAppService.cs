/*
 * Declares the onboarding calls a client makes against the server: reading options, searching and
 * checking organizations, checking names and codes, creating a tenant or a user, and saving the
 * first settings. Organization lookups take the organization id as text and the type as an int.
 * OrganizationSearchDto holds the same pair, but keeps the type as text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.Organizations.Dto;

namespace Ralvavik.Belnetix.Onboarding
{
    public interface IOnboardingAppService : IApplicationService
    {
        Task<bool> GetCanCreateGroup();

        /// <summary>
        /// The organization types to choose from.
        /// </summary>
        Task<List<ComboboxItemDto>> GetMetaData();

        Task<List<ComboboxItemDto>> GetOrganizationsForFilter(string filter, int organizationType);

        Task<OrganizationCodeValidDto> CheckSelectedOrganization(string organizationId, int organizationType);

        Task<string> GetOrganizationNameById(string organizationId, int organizationType);

        Task<CheckTenancyNameOutputDto> CheckTenancyName(string tenancyName);

        Task<ActivateUserDto> CreateTenant(OrganizationCreateNewTenantDto input);

        Task<ActivateUserDto> CreateNewUserExistingTenant(OrganizationCreateNewTenantDto input);

        Task SaveDirectAccessSetting(OnboardingDirectAccessInputDto input);

        Task SaveCreateGroupSetting(OnboardingCreateGroupInputDto input);

        Task<bool> CheckActivationCode(string activationCode);

        Task<RegisterOnboardingUserOutputDto> RegisterOnboardingUser(OnboardingRegisterCarerDto input);
    }
}
