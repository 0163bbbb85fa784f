// Stand-in for the backend: the signed-in user's profile, password rules and picture.
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.Authorization.Users.Profile;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;

namespace StandIn.Server
{
    public partial class ProfileAppService : AppServiceBase, IProfileAppService
    {
        /// <summary>
        /// The rules are fixed in this stub, whereas an ABP backend reads each password complexity
        /// rule from the user management settings, so changing those settings has no effect here.
        /// </summary>
        public Task<GetPasswordComplexitySettingOutput> GetPasswordComplexitySetting()
        {
            return Task.FromResult(new GetPasswordComplexitySettingOutput { Setting = PasswordRules });
        }

        /// <summary>The rules every new password must meet.</summary>
        public static PasswordComplexitySetting PasswordRules => new PasswordComplexitySetting
        {
            RequireDigit = true,
            RequireLowercase = true,
            RequireUppercase = true,
            RequireNonAlphanumeric = false,
            RequiredLength = 8
        };

        public Task<string> GetEditionName()
        {
            return Task.FromResult(Store.Tenants.First(t => t.Id == CurrentUser.TenantId).Edition);
        }

        public Task<CurrentUserProfileEditDto> GetCurrentUserProfileForEdit()
        {
            var user = CurrentUser;
            return Task.FromResult(new CurrentUserProfileEditDto
            {
                Name = user.Name,
                LastNamePrefix = user.LastNamePrefix,
                Surname = user.Surname,
                UserName = user.UserName,
                EmailAddress = user.EmailAddress,
                PhoneNumber = user.PhoneNumber,
                Children = Store.ChildLinks.Where(l => l.CarerId == user.Id).Select(l => Store.Users.First(u => u.Id == l.PupilId))
                    .Select(c => new CurrentUserChildrenDto { Id = c.Id, FullName = c.FullName, ProfilePictureUrl = ProfilePictures.Url(Session, c) }).ToList()
            });
        }

        public Task UpdateCurrentUserProfile(CurrentUserProfileEditDto input)
        {
            var user = CurrentUser;
            if (string.IsNullOrWhiteSpace(input.Name) || string.IsNullOrWhiteSpace(input.Surname) || string.IsNullOrWhiteSpace(input.UserName))
            {
                throw new UserFriendlyException("Name, surname and user name are required.");
            }

            if (Store.Users.Any(u => u != user && u.TenantId == user.TenantId && u.UserName == input.UserName))
            {
                throw new UserFriendlyException("This user name is already in use.");
            }

            if (Store.Users.Any(u => u != user && u.TenantId == user.TenantId && u.EmailAddress != null && u.EmailAddress == input.EmailAddress))
            {
                throw new UserFriendlyException("This email address is already in use.");
            }

            user.Name = input.Name;
            user.UserName = input.UserName;
            user.LastNamePrefix = input.LastNamePrefix;
            user.Surname = input.Surname;
            user.EmailAddress = input.EmailAddress;
            user.PhoneNumber = input.PhoneNumber;
            return Task.CompletedTask;
        }

        public Task<GetProfilePictureUrlOutputDto> GetProfilePictureUrl(GetProfilePictureUrlInputDto input)
        {
            return Task.FromResult(new GetProfilePictureUrlOutputDto { ProfilePicture = ProfilePictures.Url(Session, CurrentUser) });
        }

        /// <summary>Makes an uploaded file the user's picture.</summary>
        public Task UpdateProfilePicture(UpdateProfilePictureInput input)
        {
            if (input.FileName == null || !Store.Files.ContainsKey(input.FileName))
            {
                throw new UserFriendlyException("The picture was not uploaded.");
            }

            CurrentUser.ProfilePictureId = input.FileName;
            return Task.CompletedTask;
        }

        public Task<GetProfilePictureUrlOutputDto> DeleteAndGetDefaultProfilePicture(GetProfilePictureUrlInputDto input)
        {
            CurrentUser.ProfilePictureId = null;
            return GetProfilePictureUrl(input);
        }
    }
}
