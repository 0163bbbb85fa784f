// Stand-in for the backend: starting a school or an account from an organization, the first
// administrator's settings and registering from an invitation link.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Ralvavik.Belnetix.CarerLink.Dto;
using Ralvavik.Belnetix.Onboarding;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.Organizations.Dto;

namespace StandIn.Server
{
    public class OnboardingAppService : AppServiceBase, IOnboardingAppService
    {
        private static readonly string[] OrganizationTypes = { "Primary school", "Integral child centre", "Daycare", "Other" };

        public Task<bool> GetCanCreateGroup()
        {
            var setting = Store.Setting(CurrentUser.TenantId, CustomerSettingsAppService.CreateGroupSetting) ?? "0";
            return Task.FromResult(setting != ((int)OnboardingCreateGroupEnum.AdminGroupsOnly).ToString());
        }

        public Task<List<ComboboxItemDto>> GetMetaData()
        {
            return Task.FromResult(OrganizationTypes.Select((name, type) => new ComboboxItemDto(type.ToString(), name)).ToList());
        }

        /// <summary>Organizations of the type whose name, city or code contains the filter.</summary>
        public Task<List<ComboboxItemDto>> GetOrganizationsForFilter(string filter, int organizationType)
        {
            bool Matches(string text) => text != null && text.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase);
            return Task.FromResult(Store.Organizations
                .Where(o => o.Type == organizationType && (Matches(o.Name) || Matches(o.City) || Matches(o.Id)))
                .OrderBy(o => o.Name)
                .Select(o => new ComboboxItemDto(o.Id, o.City == null ? o.Name : o.Name + " (" + o.City + ")"))
                .ToList());
        }

        public Task<OrganizationCodeValidDto> CheckSelectedOrganization(string organizationId, int organizationType)
        {
            var organization = FindOrganization(organizationId, organizationType);
            return Task.FromResult(new OrganizationCodeValidDto
            {
                CodeValid = true,
                CodeAlreadyInUse = organization.TenantId != null,
                IsBrin = organization.Type == 0 || organization.Type == 1,
                SchoolIsMooClient = organization.IsMooClient,
                TypeIsOther = organization.Type == 3,
                Code = organization.Id,
                TenantId = organization.TenantId
            });
        }

        public Task<string> GetOrganizationNameById(string organizationId, int organizationType)
        {
            return Task.FromResult(FindOrganization(organizationId, organizationType).Name);
        }

        public Task<CheckTenancyNameOutputDto> CheckTenancyName(string tenancyName)
        {
            return Task.FromResult(new CheckTenancyNameOutputDto
            {
                IsValid = IsValidTenancyName(tenancyName),
                IsNotTaken = !Store.Tenants.Any(t => string.Equals(t.TenancyName, tenancyName, StringComparison.OrdinalIgnoreCase))
            });
        }

        /// <summary>Makes the organization a school with the user as its first administrator.</summary>
        public Task<ActivateUserDto> CreateTenant(OrganizationCreateNewTenantDto input)
        {
            var result = CheckTenancyName(input.TenancyName).Result;
            if (!result.IsValid)
            {
                throw new UserFriendlyException("The school code may only hold letters, digits, '-' and '_' and must start with a letter.");
            }

            if (!result.IsNotTaken)
            {
                throw new UserFriendlyException("This school code is already taken.");
            }

            var type = int.TryParse(input.OrganizationType, out var number) ? number : 3;
            var organization = string.IsNullOrEmpty(input.OrganizationCode) ? null : FindOrganization(input.OrganizationCode, type);
            if (organization?.TenantId != null)
            {
                throw new UserFriendlyException("This organization already has a school in the app.");
            }

            var tenant = new Tenant
            {
                Id = Store.Tenants.Max(t => t.Id) + 1,
                TenancyName = input.TenancyName,
                Name = string.IsNullOrWhiteSpace(input.OrganizationName) ? organization?.Name : input.OrganizationName
            };
            var user = AddUser(tenant.Id, input.User, "Admin", null);
            if (organization == null)
            {
                organization = new Organization { Id = "O" + Store.NextId(), Type = type, Name = tenant.Name };
                Store.Organizations.Add(organization);
            }

            organization.TenantId = tenant.Id;
            Store.Tenants.Add(tenant);
            return Task.FromResult(new ActivateUserDto { UserId = user.Id, TenantId = tenant.Id });
        }

        /// <summary>
        /// A staff account at the organization's school: accepted at once when the school lets
        /// colleagues with its mail domain in directly, else it waits for the administrator.
        /// </summary>
        public Task<ActivateUserDto> CreateNewUserExistingTenant(OrganizationCreateNewTenantDto input)
        {
            var tenant = Store.Tenants.FirstOrDefault(t => t.Id == input.TenantId) ?? throw new UserFriendlyException("This organization has no school in the app yet.");
            var domain = Store.Setting(tenant.Id, CustomerSettingsAppService.SchoolDomainSetting);
            var direct = (Store.Setting(tenant.Id, CustomerSettingsAppService.DirectAccessSetting) ?? "0") == ((int)OnboardingDirectAccessEnum.WithSchoolDomain).ToString()
                && !string.IsNullOrWhiteSpace(domain)
                && (input.User.EmailAddress ?? "").EndsWith("@" + domain.Trim().TrimStart('@'), StringComparison.OrdinalIgnoreCase);
            var user = AddUser(tenant.Id, input.User, "Teacher", direct ? "Accepted" : "Pending");
            return Task.FromResult(new ActivateUserDto { UserId = user.Id, TenantId = tenant.Id });
        }

        public Task SaveDirectAccessSetting(OnboardingDirectAccessInputDto input)
        {
            CheckPermission("Pages.Administration.Settings");
            var settings = Store.Tenants.First(t => t.Id == CurrentUser.TenantId).Settings;
            settings[CustomerSettingsAppService.DirectAccessSetting] = ((int)input.DirectAccessSetting).ToString();
            settings[CustomerSettingsAppService.SchoolDomainSetting] = input.SchoolDomain;
            return Task.CompletedTask;
        }

        public Task SaveCreateGroupSetting(OnboardingCreateGroupInputDto input)
        {
            CheckPermission("Pages.Administration.Settings");
            Store.Tenants.First(t => t.Id == CurrentUser.TenantId).Settings[CustomerSettingsAppService.CreateGroupSetting] = ((int)input.CreateGroupSetting).ToString();
            return Task.CompletedTask;
        }

        public Task<bool> CheckActivationCode(string activationCode)
        {
            return Task.FromResult(FindInvitation(activationCode) != null);
        }

        /// <summary>A carer account at the invitation's school, in its group when it names one.</summary>
        public Task<RegisterOnboardingUserOutputDto> RegisterOnboardingUser(OnboardingRegisterCarerDto input)
        {
            var invitation = FindInvitation(input.ActivationCode);
            if (invitation == null)
            {
                return Task.FromResult(new RegisterOnboardingUserOutputDto { ErrorMessage = "This invitation link is not valid or was used already." });
            }

            User user;
            try
            {
                user = AddUser(invitation.TenantId, input, "Carer", null);
            }
            catch (UserFriendlyException exception)
            {
                return Task.FromResult(new RegisterOnboardingUserOutputDto { ErrorMessage = exception.Message });
            }

            var tenant = Store.Tenants.First(t => t.Id == invitation.TenantId);
            invitation.UsedByUserId = user.Id;
            var group = Store.Groups.FirstOrDefault(g => g.Id == invitation.GroupId);
            if (group != null)
            {
                group.Members[user.Id] = "Carer";
            }

            return Task.FromResult(new RegisterOnboardingUserOutputDto { Success = true, TenantId = tenant.Id, TenancyName = tenant.TenancyName });
        }

        public static bool IsValidTenancyName(string tenancyName)
        {
            return tenancyName != null && Regex.IsMatch(tenancyName, "^[a-zA-Z][a-zA-Z0-9_-]{1,}$");
        }

        private Organization FindOrganization(string id, int type)
        {
            return Organization.Find(Store, id, type) ?? throw new UserFriendlyException("This organization is unknown.");
        }

        private Invitation FindInvitation(string code)
        {
            return Store.Invitations.FirstOrDefault(i => i.Code == code && i.UsedByUserId == null);
        }

        private User AddUser(int tenantId, RegisterCarerDto input, string role, string registrationStatus)
        {
            if (input == null || string.IsNullOrWhiteSpace(input.EmailAddress) || string.IsNullOrWhiteSpace(input.Password))
            {
                throw new UserFriendlyException("Email address and password are required.");
            }

            if (Store.Users.Any(u => u.TenantId == tenantId && string.Equals(u.EmailAddress, input.EmailAddress, StringComparison.OrdinalIgnoreCase)))
            {
                throw new UserFriendlyException("There is already an account with this email address at this school.");
            }

            var problem = ProfileAppService.PasswordProblem(input.Password);
            if (problem != null)
            {
                throw new UserFriendlyException(problem);
            }

            var user = new User
            {
                Id = Store.NextId(),
                TenantId = tenantId,
                UserName = input.UserName ?? input.EmailAddress,
                Name = input.Name,
                Surname = input.Surname,
                EmailAddress = input.EmailAddress,
                Password = input.Password,
                Roles = new List<string> { role },
                RegistrationStatus = registrationStatus
            };
            Store.Users.Add(user);
            return user;
        }
    }
}
