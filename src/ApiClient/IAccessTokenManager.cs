/*
 * Contract for the sign-in session. AbpApiClient calls GetAccessToken on every request that may
 * carry a token, and a null return sends the request without one.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public interface IAccessTokenManager
    {
        AbpAuthenticateResultModel AuthenticateResult { get; set; }

        bool IsUserLoggedIn { get; }

        string GetAccessToken();

        Task<AbpAuthenticateResultModel> LoginAsync();

        Task<AbpAuthenticateResultModel> ConfirmationLinkLoginAsync(ActivateEmailInput input);

        void Logout();
    }
}
