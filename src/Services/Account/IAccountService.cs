/*
 * Declares the account operations: logging in with stored credentials or an activation link,
 * finishing authentication from a result, logging out, handling a session timeout, managing
 * accounts kept on the phone, checking password complexity and switching to a user named in a
 * notification.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;
using Ralvavik.Belnetix.Services.Storage;

namespace Ralvavik.Belnetix.Services.Account
{
    public interface IAccountService
    {
        AbpAuthenticateModel AbpAuthenticateModel { get; set; }

        Task LoginUserAsync(bool removedCurrentAccount = false, bool switchedCurrentAccount = false);

        Task LoginUserByConfirmationLinkAsync(ActivateEmailInput userDto);

        Task FinishAuthenticate(AbpAuthenticateResultModel result);

        Task LogoutAsync();

        Task HandleSessionTimeoutAsync();

        Task RemoveUserFromDataStorage(int index);

        Task RemoveAccountsFromPhone();

        Task<bool> CheckPasswordForComplexity(string password);

        void MenuChanged();

        Task SetNewUserFromNotification(DataStorageUser dataStorageUser);
    }
}
