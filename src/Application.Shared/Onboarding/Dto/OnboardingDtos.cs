/*
 * Data carriers for the onboarding flow. They hold the settings chosen in the first steps, the
 * result of checking a picked organization, the input for creating a tenant or a user in an
 * existing tenant, and the result of registering an onboarding user. IOnboardingAppService takes
 * and returns these types. They hold no logic, so every field keeps its type's default until a
 * caller sets it.
 */
using Ralvavik.Belnetix.CarerLink.Dto;

namespace Ralvavik.Belnetix.Onboarding.Dto
{
    public class OnboardingDirectAccessInputDto
    {
        public OnboardingDirectAccessEnum DirectAccessSetting { get; set; }

        public string SchoolDomain { get; set; }
    }

    public class OnboardingCreateGroupInputDto
    {
        public OnboardingCreateGroupEnum CreateGroupSetting { get; set; }
    }

    /// <summary>
    /// Id and Type as the search picked them; Type is the organization type's number as text.
    /// </summary>
    public class OrganizationSearchDto
    {
        public string Id { get; set; }

        public string Type { get; set; }
    }

    public class OrganizationCodeValidDto
    {
        public bool CodeValid { get; set; }

        public bool CodeAlreadyInUse { get; set; }

        public bool IsBrin { get; set; }

        public bool SchoolIsMooClient { get; set; }

        public bool TypeIsOther { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// Nullable, unlike TenantId on RegisterOnboardingUserOutputDto, so an unset value stays
        /// apart from tenant 0.
        /// </summary>
        public int? TenantId { get; set; }
    }

    public class OrganizationDataDto
    {
        public string TenantName { get; set; }

        public string Code { get; set; }

        public string Type { get; set; }

        public bool TypeIsOther { get; set; }

        public bool SchoolIsMooClient { get; set; }

        public int? TenantId { get; set; }
    }

    /// <summary>
    /// Passed to both CreateTenant and CreateNewUserExistingTenant; the nested User carries the
    /// carer's registration data.
    /// </summary>
    public class OrganizationCreateNewTenantDto
    {
        public string OrganizationName { get; set; }

        public string OrganizationCode { get; set; }

        public string OrganizationType { get; set; }

        public bool TypeIsOther { get; set; }

        public int? TenantId { get; set; }

        public string TenancyName { get; set; }

        public RegisterCarerDto User { get; set; }
    }

    public class CheckTenancyNameOutputDto
    {
        public bool IsValid { get; set; }

        public bool IsNotTaken { get; set; }
    }

    /// <summary>
    /// RegisterOnboardingUser takes this type: the RegisterCarerDto fields plus the activation
    /// code.
    /// </summary>
    public class OnboardingRegisterCarerDto : RegisterCarerDto
    {
        public string ActivationCode { get; set; }
    }

    public class RegisterOnboardingUserOutputDto
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// A plain int, so it reads 0 whenever it was not set.
        /// </summary>
        public int TenantId { get; set; }

        public string TenancyName { get; set; }
    }
}
