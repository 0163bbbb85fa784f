/*
 * Lets a user set a new password after a reset, then signs them in with it. InitializeAsync
 * accepts either an AbpAuthenticateResultModel directly or a Uri whose "c" query value is
 * decrypted with SimpleStringCipher and parsed into a user id and reset code. Editing either
 * password field re-evaluates whether the change button is enabled. The send command checks that
 * both entries match and calls ResetPasswordMobile inside a busy scope. On success it copies the
 * returned email and tenant, plus the new password, into the account service's authenticate model,
 * closes the modal and logs in.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Abp.Runtime.Security;
using Acr.UserDialogs;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Authorization.Accounts;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Services.Storage;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    public class ResetPasswordModalViewModel : XamarinViewModel
    {
        private ICommand _sendChangePasswordCommand;
        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance.
        /// </summary>
        public ICommand SendChangePasswordCommand => _sendChangePasswordCommand ?? (_sendChangePasswordCommand = new AsyncCommandWithErrorTracking(SendChangePasswordAsync));

        private string _newPassword;
        public string NewPassword
        {
            get => _newPassword;
            // SetChangePasswordButtonEnabled is passed as the change callback, so the button state
            // is recomputed after the value is stored.
            set => SetProperty(ref _newPassword, value, SetChangePasswordButtonEnabled);
        }

        private string _newPasswordRepeat;
        public string NewPasswordRepeat
        {
            get => _newPasswordRepeat;
            set => SetProperty(ref _newPasswordRepeat, value, SetChangePasswordButtonEnabled);
        }

        private bool _isChangePasswordEnabled;
        public bool IsChangePasswordEnabled
        {
            get => _isChangePasswordEnabled;
            set => SetProperty(ref _isChangePasswordEnabled, value);
        }

        private AbpAuthenticateResultModel _navigationData;

        private readonly IAccountAppService _accountAppService;
        private readonly IAccountService _accountService;
        private readonly IDataStorageService _dataStorageService;

        public ResetPasswordModalViewModel(
            IAccountAppService accountAppService,
            IAccountService accountService,
            IDataStorageService dataStorageService)
        {
            _accountAppService = accountAppService;
            _accountService = accountService;
            _dataStorageService = dataStorageService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            if (navigationData != null)
            {
                // This is an exact type comparison, so any other type goes on to the cast to
                // AbpAuthenticateResultModel below.
                if (navigationData.GetType() == typeof(Uri))
                {
                    var navData = (Uri)navigationData;
                    var request = HttpUtility.ParseQueryString(navData.Query);

                    // The value is null when "c" is absent, and ResolveParameters then returns an
                    // empty model.
                    var hexCode = request["c"];

                    _navigationData = ResolveParameters(hexCode);

                    return Task.Delay(1);
                }

                _navigationData = (AbpAuthenticateResultModel)navigationData;
            }

            return Task.CompletedTask;
        }

        public void SetChangePasswordButtonEnabled()
        {
            // Only checks that both fields are non-blank; for example "abc" and " " gives false.
            // Whether they match is checked in SendChangePasswordAsync.
            IsChangePasswordEnabled = !string.IsNullOrWhiteSpace(NewPassword) && !string.IsNullOrWhiteSpace(NewPasswordRepeat);
        }

        private AbpAuthenticateResultModel ResolveParameters(string code)
        {
            // The field is assigned here as well as returned, so the caller's assignment stores
            // this same object.
            _navigationData = new AbpAuthenticateResultModel();

            if (!string.IsNullOrEmpty(code))
            {
                var hexStringCode = SimpleStringCipher.Instance.Decrypt(code);

                // The decrypted text is parsed as a query string in turn, for example
                // "userId=5&resetCode=x" gives UserId 5 and PasswordResetCode "x".
                var hexRequest = HttpUtility.ParseQueryString(hexStringCode);

                if (hexRequest["userId"] != null)
                {
                    // Convert.ToInt32 throws a FormatException if the value is not numeric.
                    _navigationData.UserId = Convert.ToInt32(hexRequest["userId"]);
                }

                if (hexRequest["resetCode"] != null)
                {
                    _navigationData.PasswordResetCode = hexRequest["resetCode"];
                }
            }

            return _navigationData;
        }

        private Task SendChangePasswordAsync()
        {
            // Ordinal string equality; on a mismatch only the alert is shown and no request is
            // sent.
            if (NewPassword != NewPasswordRepeat)
            {
                return UserDialogs.Instance.AlertAsync(L.Localize("PasswordsDontMatch"));
            }

            // WebRequestExecuter runs the reset call and passes the ResetPasswordOutput to
            // PasswordChangedAsync when it succeeds.
            return SetBusyAsync(() => WebRequestExecuter.Execute(() =>
                     _accountAppService.ResetPasswordMobile(new ResetPasswordInput()
                     {
                         UserId = _navigationData.UserId,
                         Password = NewPassword,
                         ResetCode = _navigationData.PasswordResetCode
                     }), PasswordChangedAsync));
        }

        private async Task PasswordChangedAsync(ResetPasswordOutput result)
        {
            UserDialogs.Instance.Toast(L.Localize("YourPasswordHasChangedSuccessfully"));
            // Fills the shared authenticate model so that LoginUserAsync signs in with the new
            // credentials; the modal is closed before login starts.
            _accountService.AbpAuthenticateModel.UserNameOrEmailAddress = result.EmailAddress;
            _accountService.AbpAuthenticateModel.TenantId = result.TenantId;
            _accountService.AbpAuthenticateModel.Password = NewPassword;
            await ModalService.CloseModalAsync();
            await _accountService.LoginUserAsync();
        }
    }
}
