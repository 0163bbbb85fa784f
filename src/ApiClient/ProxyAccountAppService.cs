/*
 * Maps IAccountAppService onto api/services/app/Account/{method}. These calls run around sign-in,
 * but each request still gets any stored bearer token and the current tenant header from
 * AbpApiClient.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.Authorization.Accounts;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyAccountAppService : ProxyAppServiceBase, IAccountAppService
    {
        /// <summary>
        /// A GET, so the input's fields are sent as query parameters.
        /// </summary>
        public Task<IsTenantAvailableOutput> IsTenantAvailable(IsTenantAvailableInput input) => GetAsync<IsTenantAvailableOutput>("IsTenantAvailable", input);

        public Task SendPasswordResetCode(SendPasswordResetCodeInput input) => PostAsync("SendPasswordResetCode", input);

        public Task SendSchoolCodesForEmailAddress(SendSchoolCodesInput input) => PostAsync("SendSchoolCodesForEmailAddress", input);

        public Task ActivateEmail(ActivateEmailInput input) => PostAsync("ActivateEmail", input);

        public Task<ResetPasswordOutput> ResetPasswordMobile(ResetPasswordInput input) => PostAsync<ResetPasswordOutput>("ResetPasswordMobile", input);
    }
}
