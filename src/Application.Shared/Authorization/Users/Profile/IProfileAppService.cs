using System.Threading.Tasks;
using System.Collections.Generic;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;
using Ralvavik.Belnetix.PrivacySettings.Dto;

namespace Ralvavik.Belnetix.Authorization.Users.Profile
{
    public interface IProfileAppService : IApplicationService
    {
        Task<GetPasswordComplexitySettingOutput> GetPasswordComplexitySetting();

        Task<string> GetEditionName();

        Task<CurrentUserProfileEditDto> GetCurrentUserProfileForEdit();

        Task UpdateCurrentUserProfile(CurrentUserProfileEditDto input);

        Task<GetProfilePictureUrlOutputDto> GetProfilePictureUrl(GetProfilePictureUrlInputDto input);

        /// <summary>
        /// Sets the file uploaded under FileName as the user's picture.
        /// </summary>
        Task UpdateProfilePicture(UpdateProfilePictureInput input);

        Task<GetProfilePictureUrlOutputDto> DeleteAndGetDefaultProfilePicture(GetProfilePictureUrlInputDto input);

        /// <summary>
        /// Fails when CurrentPassword is not the user's password.
        /// </summary>
        Task ChangePassword(ChangePasswordInput input);

        /// <summary>
        /// The privacy answers of the current user (Id = own id) or of one of the user's children.
        /// </summary>
        Task<List<UserPrivacySettingsDto>> GetPrivacySettings(EntityDto<long> input);

        Task UpdatePrivacySettings(UpdatePrivacySettingsInput input);
    }
}
