/*
 * Maps IProfileAppService onto api/services/app/Profile/{method}. Reads are GETs with their input
 * in the query string, and updates are PUTs with a JSON body whose result is dropped. Changing the
 * password is a POST.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Authorization.Users.Profile;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;
using Ralvavik.Belnetix.PrivacySettings.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyProfileAppService : ProxyAppServiceBase, IProfileAppService
    {
        public Task<GetPasswordComplexitySettingOutput> GetPasswordComplexitySetting() => GetAsync<GetPasswordComplexitySettingOutput>("GetPasswordComplexitySetting");

        public Task<string> GetEditionName() => GetAsync<string>("GetEditionName");

        public Task<CurrentUserProfileEditDto> GetCurrentUserProfileForEdit() => GetAsync<CurrentUserProfileEditDto>("GetCurrentUserProfileForEdit");

        public Task UpdateCurrentUserProfile(CurrentUserProfileEditDto input) => PutAsync("UpdateCurrentUserProfile", input);

        public Task<GetProfilePictureUrlOutputDto> GetProfilePictureUrl(GetProfilePictureUrlInputDto input) => GetAsync<GetProfilePictureUrlOutputDto>("GetProfilePictureUrl", input);

        public Task UpdateProfilePicture(UpdateProfilePictureInput input) => PutAsync("UpdateProfilePicture", input);

        /// <summary>
        /// Calls ApiClient directly because the base has no DeleteAsync that returns a result. The
        /// input is sent as query parameters, and the default picture's URL comes back.
        /// </summary>
        public Task<GetProfilePictureUrlOutputDto> DeleteAndGetDefaultProfilePicture(GetProfilePictureUrlInputDto input) => ApiClient.DeleteAsync<GetProfilePictureUrlOutputDto>(ServiceUrl + "DeleteAndGetDefaultProfilePicture", input);

        public Task ChangePassword(ChangePasswordInput input) => PostAsync("ChangePassword", input);

        /// <summary>
        /// The EntityDto is sent as query parameters.
        /// </summary>
        public Task<List<UserPrivacySettingsDto>> GetPrivacySettings(EntityDto<long> input) => GetAsync<List<UserPrivacySettingsDto>>("GetPrivacySettings", input);

        public Task UpdatePrivacySettings(UpdatePrivacySettingsInput input) => PutAsync("UpdatePrivacySettings", input);
    }
}
