/*
 * Changes the password in three steps, each of which can end the attempt. The two new entries must
 * be equal, which is checked locally with no request. The new password must then pass the account
 * service's complexity check. Only after that is the profile service asked to change it, and
 * success shows a toast and goes back. Each text setter re-raises IsChangePasswordEnabled.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Authorization.Users.Profile;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels
{
    /// <summary>
    /// Changes the signed-in user's password: the new one is typed twice and must meet the
    /// server's complexity rules; the server checks the current one.
    /// </summary>
    public class ChangePasswordViewModel : XamarinViewModel
    {
        private readonly IProfileAppService _profileAppService;
        private readonly IAccountService _accountService;
        private ICommand _changePasswordCommand;
        private string _currentPassword;
        private string _newPassword;
        private string _newPasswordRepeat;

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public ICommand ChangePasswordCommand => _changePasswordCommand ??= new AsyncHttpRequestCommand(ChangePassword);

        public string CurrentPassword
        {
            get => _currentPassword;
            set => SetProperty(ref _currentPassword, value, () => RaisePropertyChanged(() => IsChangePasswordEnabled));
        }

        public string NewPassword
        {
            get => _newPassword;
            set => SetProperty(ref _newPassword, value, () => RaisePropertyChanged(() => IsChangePasswordEnabled));
        }

        public string NewPasswordRepeat
        {
            get => _newPasswordRepeat;
            set => SetProperty(ref _newPasswordRepeat, value, () => RaisePropertyChanged(() => IsChangePasswordEnabled));
        }

        /// <summary>
        /// Only checks that all three fields are filled; whether the two new entries match is left
        /// to ChangePassword.
        /// </summary>
        public bool IsChangePasswordEnabled => !string.IsNullOrEmpty(CurrentPassword) && !string.IsNullOrEmpty(NewPassword) && !string.IsNullOrEmpty(NewPasswordRepeat);

        public ChangePasswordViewModel(IProfileAppService profileAppService, IAccountService accountService)
        {
            _profileAppService = profileAppService;
            _accountService = accountService;
        }

        private async Task ChangePassword()
        {
            // The != operator on strings compares ordinally, so "Secret1" and "secret1" count as
            // different. Either way the alert shows and the method returns before any busy
            // indicator or request.
            if (NewPassword != NewPasswordRepeat)
            {
                await UserDialogs.Instance.AlertAsync(L.Localize("PasswordsDontMatch"));
                return;
            }

            await SetBusyAsync(async () =>
            {
                // The complexity check warns the user itself when it fails.
                if (!await _accountService.CheckPasswordForComplexity(NewPassword))
                {
                    return;
                }

                // The complexity check and the change run inside the same busy period, so the
                // indicator stays up across both calls.
                await WebRequestExecuter.Execute(
                    () => _profileAppService.ChangePassword(new ChangePasswordInput { CurrentPassword = CurrentPassword, NewPassword = NewPassword }),
                    async () =>
                    {
                        UserDialogs.Instance.Toast(L.Localize("YourPasswordHasChangedSuccessfully"));
                        await NavigationService.GoBackAsync();
                    });
            });
        }
    }
}
