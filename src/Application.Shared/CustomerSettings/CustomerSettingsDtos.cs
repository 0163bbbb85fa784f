/*
 * Customer-settings contracts: a tenant's contact details as plain strings, and a request that
 * bundles onboarding group creation with onboarding direct access so both travel in one call.
 */
using Ralvavik.Belnetix.Onboarding.Dto;

namespace Ralvavik.Belnetix.CustomerSettings
{
    public class TenantContactInformationDto
    {
        public string Street { get; set; }

        public string HouseNumber { get; set; }

        public string Zipcode { get; set; }

        public string City { get; set; }

        public string PhoneNumber { get; set; }

        public string Website { get; set; }

        public string Email { get; set; }
    }

    public class CreateGroupAndDirectAccessDto
    {
        public OnboardingCreateGroupInputDto CreateGroup { get; set; }

        public OnboardingDirectAccessInputDto DirectAccess { get; set; }
    }
}
