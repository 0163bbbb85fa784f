/*
 * Manages the signed-in account on the device: logging in with credentials or a confirmation link,
 * finishing authentication, switching between stored accounts, logging out and handling session
 * expiry. A successful login goes through AuthenticateSucceed into FinishAuthenticate.
 * FinishAuthenticate stores the token and login info, loads user configuration, adds the user to
 * the stored account list, registers the device if it has no id yet, and shows MainView. Stored
 * accounts live in the data storage service's DataStorageUsers list, and _accountIndex points into
 * it for ChangeAccount. Each logout path clears the token manager, the application context and
 * session persistence before showing LoginView.
 */
using Abp.Collections.Extensions;
using Abp.Dependency;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Authorization.Users.Profile;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Sessions;
using Ralvavik.Belnetix.Sessions.Dto;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Services.Storage;
using Ralvavik.Belnetix.Views;
using Plugin.AzurePushNotification;
using Microsoft.AppCenter.Analytics;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;
using Microsoft.AppCenter.Crashes;
using Ralvavik.Belnetix.Device;
using Ralvavik.Belnetix.Services.Device;
using Ralvavik.Belnetix.Core.DataStorage;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.UI;
using System.Resources;
using Ralvavik.Belnetix.Services.Modal;

namespace Ralvavik.Belnetix.Services.Account
{
    public class AccountService : IAccountService, ISingletonDependency
    {
        private readonly IApplicationContext _applicationContext;
        private readonly ISessionAppService _sessionAppService;
        private readonly IAccessTokenManager _accessTokenManager;
        private readonly INavigationService _navigationService;
        private readonly IProfileAppService _profileAppService;
        private readonly IDeviceService _deviceService;
        private readonly IModalService _modalService;
        private readonly IDataStorageService _dataStorageService;

        /// <summary>
        /// Position in DataStorageUsers of the account ChangeAccount loads.
        /// RemoveUserFromDataStorage resets it to 0, and FailedLogin moves it forward after a
        /// failed login when the current account was removed.
        /// </summary>
        private int _accountIndex;

        /// <summary>
        /// AbpAuthenticateModel is injected and exposed as a public property; AuthenticateSucceed
        /// clears its Password after a successful login.
        /// </summary>
        public AccountService(
            IApplicationContext applicationContext,
            ISessionAppService sessionAppService,
            IAccessTokenManager accessTokenManager,
            INavigationService navigationService,
            AbpAuthenticateModel abpAuthenticateModel, 
            IModalService modalService, 
            IDataStorageService dataStorageService, 
            IProfileAppService profileAppService, 
            IDeviceService deviceService)
        {

            _applicationContext = applicationContext;
            _sessionAppService = sessionAppService;
            _accessTokenManager = accessTokenManager;
            _navigationService = navigationService;
            _dataStorageService = dataStorageService;
            AbpAuthenticateModel = abpAuthenticateModel;
            _modalService = modalService;
            _profileAppService = profileAppService;
            _deviceService = deviceService;
        }

        /// <summary>
        /// Logs in with the activation data from an email confirmation link while a loading dialog
        /// is shown. FailedLogin gets both flags false, so a failure always ends in LogoutAsync.
        /// </summary>
        public async Task LoginUserByConfirmationLinkAsync(ActivateEmailInput userDto)
        {
            UserDialogs.Instance.ShowLoading($"{ L.Localize("YouWillBeLoggedIn")}");

            await (WebRequestExecuter.Execute<AbpAuthenticateResultModel>(
                 async () => await _accessTokenManager.ConfirmationLinkLoginAsync(userDto),
                 async (result) =>
                 {
                     await AuthenticateSucceed(result);
                 },
                 (ex) => FailedLogin(ex, false, false)
          , throwExceptions: true));
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Only the token, the in-memory login info and the persisted session are cleared; the
        /// stored account list is not changed here.
        /// </summary>
        public async Task LogoutAsync()
        {
            _accessTokenManager.Logout();
            _applicationContext.ClearLoginInfo();
            _dataStorageService.ClearSessionPersistance();
            await GoToLoginPageAsync();
        }

        /// <summary>
        /// Unlike LogoutAsync, this also removes the current user from the stored account list
        /// after the alert. When Application.Current is null, LoginView is recorded as the
        /// navigation service's ViewVariable instead of being set as the main page.
        /// </summary>
        public async Task HandleSessionTimeoutAsync()
        {
            await UserDialogs.Instance.AlertAsync($"Je moet opnieuw inloggen", "Sessie verlopen");
            await _dataStorageService.RemoveCurrentUserFromDataStorage();
            _accessTokenManager.Logout();
            _applicationContext.ClearLoginInfo();
            _dataStorageService.ClearSessionPersistance();

            await UserConfigurationManager.GetIfNeedsAsync();
            if (Xamarin.Forms.Application.Current != null)
            {
                await GoToLoginPageAsync();
            }
            else
            {
                _navigationService.ViewVariable = new Models.Common.ViewVariable()
                {
                    Type = typeof(LoginView)
                };
            }
        }

        /// <summary>
        /// The entry is read before removal because removing it shifts the later entries down. Its
        /// user id is then used to unregister this device for that user.
        /// </summary>
        public async Task RemoveUserFromDataStorage(int index)
        {
            var dataStorageUser = _dataStorageService.DataStorageUsers[index];
            await _dataStorageService.RemoveUserFromDataStorage(index);
            var result = await _deviceService.UnregisterDevice(dataStorageUser.LoginInfo.User.Id);
            // When unregistering returns false, nothing more happens, although the account is
            // already gone from storage. DeviceService also returns false when its request throws.
            if (result)
            {
                UserDialogs.Instance.Toast(L.Localize("TheAccountHasBeenForgotten"));
                if (_dataStorageService.CheckIfThisIsCurrentAccount(dataStorageUser))
                {
                    // If the forgotten account was the current one, the first remaining account is
                    // loaded, or the user is logged out when none remain. Example: accounts A, B
                    // and C with B current; removing index 1 leaves A and C, and A is loaded.
                    if (_dataStorageService.DataStorageUsers.Any())
                    {
                        _accountIndex = 0;
                        await ChangeAccount();
                    }
                    else
                    {
                        await LogoutAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Reports an "Old account found" error with the device id to App Center. It then replaces
        /// the stored account list with an empty one, saves it and logs out.
        /// </summary>
        public async Task RemoveAccountsFromPhone()
        {
            var crashDict = new Dictionary<string, string>
            {
                { "DeviceId", $"{_dataStorageService.RetrieveDeviceId()}" }
            };
            Crashes.TrackError(new Exception("Old account found"), crashDict);
            _dataStorageService.DataStorageUsers = new List<DataStorageUser>();
            await _dataStorageService.SaveAccountList();
            await LogoutAsync();
        }

        /// <summary>
        /// Fetches the server's password complexity setting and collects one hint per rule the
        /// password breaks, shown together in one warning. Example: RequireDigit with
        /// RequiredLength 8 and password "abcdef" gives a digit hint and a length hint, each on its
        /// own line after "* ", and returns false.
        /// </summary>
        public async Task<bool> CheckPasswordForComplexity(string password)
        {
            // Only the callback sets this to false, so the method returns true whenever the
            // callback does not run.
            var isValid = true;
            await WebRequestExecuter.Execute(
                      () => _profileAppService.GetPasswordComplexitySetting(),
                      (result) =>
                      {
                          var passwordErrorMessages = new List<string>();

                          if (result.Setting.RequireDigit && !password.Any(char.IsDigit))
                          {
                              passwordErrorMessages.Add($"{L.Localize("PasswordComplexity_RequireDigit_Hint")}");
                          }

                          if (result.Setting.RequireLowercase && !password.Any(char.IsLower))
                          {
                              passwordErrorMessages.Add($"{L.Localize("PasswordComplexity_RequireLowercase_Hint", result.Setting.RequiredLength)}");
                          }

                          if (result.Setting.RequireUppercase && !password.Any(char.IsUpper))
                          {
                              passwordErrorMessages.Add($"{L.Localize("PasswordComplexity_RequireUppercase_Hint", result.Setting.RequiredLength)}");
                          }

                          // All is true for an empty string, so an empty password also gets this
                          // hint when the rule is on.
                          if (result.Setting.RequireNonAlphanumeric && password.All(char.IsLetterOrDigit))
                          {
                              passwordErrorMessages.Add($"{L.Localize("PasswordComplexity_RequireNonAlphanumeric_Hint", result.Setting.RequiredLength)}");
                          }

                          if (password.Length < result.Setting.RequiredLength)
                          {
                              passwordErrorMessages.Add($"{L.Localize("PasswordComplexity_RequiredLength_Hint", result.Setting.RequiredLength)}");
                          }

                          if (passwordErrorMessages.Any())
                          {
                              var list = passwordErrorMessages.Select(x => "* " + x).JoinAsString(Environment.NewLine);
                              UserDialogHelper.Warn(list, LocalizationSource.RemoteTranslation);
                              isValid = false;
                          }
                          return Task.CompletedTask;
                      });

            return isValid;
        }
        /// <summary>
        /// Sends the same "MenuItemsChanged" message as SetNewUserFromNotification, with this
        /// service as the sender.
        /// </summary>
        public void MenuChanged()
        {
            MessagingCenter.Send(this, "MenuItemsChanged");
        }

        /// <summary>
        /// Makes a stored account current, as ChangeAccount does, but it neither refreshes
        /// configuration nor changes the main page; only the menu message is sent.
        /// </summary>
        public async Task SetNewUserFromNotification(DataStorageUser dataStorageUser)
        {
            await _dataStorageService.StoreAuthenticateResultAsync(dataStorageUser.AuthenticateResult);
            _accessTokenManager.AuthenticateResult = dataStorageUser.AuthenticateResult;
            _applicationContext.Load(dataStorageUser.LoginInfo);

            await _dataStorageService.StoreLoginInfoAsync(dataStorageUser.LoginInfo);

            MessagingCenter.Send(this, "MenuItemsChanged");
        }

        /// <summary>
        /// The result is given to the token manager before any request below is made.
        /// SaveUserToDataStorageList runs only after SetCurrentUserInfoAsync has stored the login
        /// info and the configuration has been fetched.
        /// </summary>
        public async Task FinishAuthenticate(AbpAuthenticateResultModel result)
        {
            _accessTokenManager.AuthenticateResult = result;
            await _dataStorageService.StoreAuthenticateResultAsync(result);

            await SetCurrentUserInfoAsync();

            await UserConfigurationManager.GetAsync();
            await _dataStorageService.SaveUserToDataStorageList();


            var deviceId = _dataStorageService.RetrieveDeviceId();
            // The device is registered only when no id is stored yet. RegisterOnlyDevice stores
            // the id the server returns, and UpdateDeviceToken then sends the current push token
            // for the stored id.
            if (!deviceId.HasValue)
            {
                var deviceService = DependencyResolver.Resolve<IDeviceService>();
                await deviceService.RegisterOnlyDevice();

                await deviceService.UpdateDeviceToken(CrossAzurePushNotification.Current.Token);
            }

            await _navigationService.SetMainPage<MainView>(null, true);
        }

        /// <summary>
        /// The flags only matter on failure. With switchedCurrentAccount true, FailedLogin does
        /// nothing; with removedCurrentAccount true, it tries the next stored account.
        /// </summary>
        public async Task LoginUserAsync(bool removedCurrentAccount, bool switchedCurrentAccount = false)
        {
            await (WebRequestExecuter.Execute(
                async () => await _accessTokenManager.LoginAsync(),
                async (result) =>
                {
                    await AuthenticateSucceed(result);
                },
                (ex) => FailedLogin(ex, removedCurrentAccount, switchedCurrentAccount)
                , throwExceptions: true));
        }

        private async Task GoToLoginPageAsync()
        {
            await _navigationService.SetMainPage<LoginView>(null, true);
        }

        /// <summary>
        /// When the server requires a password reset, login stops after ResetPasswordModalView
        /// opens with the result; nothing is stored and FinishAuthenticate is not called.
        /// </summary>
        private async Task AuthenticateSucceed(AbpAuthenticateResultModel result)
        {
            if (result.ShouldResetPassword)
            {
                await UserDialogs.Instance.AlertAsync(L.Localize("ChangePasswordToLogin"), L.Localize("LoginFailed"), L.Localize("Ok"));
                await _modalService.ShowModalAsync<ResetPasswordModalView>(result);
                return;
            }

            AbpAuthenticateModel.Password = null;

            await FinishAuthenticate(result);
            // The App Center login event, tagged with the user id, is sent only after
            // FinishAuthenticate completes.
            AppCenterLog(result);
        }

        private void AppCenterLog(AbpAuthenticateResultModel input)
        {
            var properties = new Dictionary<string, string>
            {
                { "UserId", input.UserId.ToString() }
            };

            Analytics.TrackEvent("User login", properties);
        }

        /// <summary>
        /// On success, GetCurrentUserInfoExecuted puts the session's login info into the
        /// application context and persists the context's copy.
        /// </summary>
        private async Task SetCurrentUserInfoAsync()
        {
            await WebRequestExecuter.Execute(
                async () => await _sessionAppService.GetCurrentLoginInformations(),
                GetCurrentUserInfoExecuted);
        }

        private async Task GetCurrentUserInfoExecuted(GetCurrentLoginInformationsOutput result)
        {
            _applicationContext.SetLoginInfo(result);
            await _dataStorageService.StoreLoginInfoAsync(_applicationContext.LoginInfo);
        }

        /// <summary>
        /// Loads the stored account at _accountIndex into storage, the token manager and the
        /// application context, then reloads configuration, rebuilds the menu and shows MainView.
        /// Callers set _accountIndex first.
        /// </summary>
        private async Task ChangeAccount()
        {
            var dataStorageUser = _dataStorageService.DataStorageUsers[_accountIndex];
            await _dataStorageService.StoreAuthenticateResultAsync(dataStorageUser.AuthenticateResult);
            _accessTokenManager.AuthenticateResult = dataStorageUser.AuthenticateResult;
            await _dataStorageService.StoreLoginInfoAsync(dataStorageUser.LoginInfo);
            _applicationContext.Load(dataStorageUser.LoginInfo);
            // Clearing Configuration drops the previous account's configuration before
            // GetIfNeedsAsync runs.
            _applicationContext.Configuration = null;
            await UserConfigurationManager.GetIfNeedsAsync();
            _navigationService.ResetNavigationMenuItems();
            await _navigationService.SetMainPage<MainView>(null, true);
        }

        /// <summary>
        /// Example: three stored accounts, _accountIndex 0 and a removed current account; Count - 1
        /// = 2 &gt; 0, so index 1 is loaded. At index 2 the test fails and the user is logged out.
        /// </summary>
        private async Task FailedLogin(Exception arg, bool removedCurrentAccount, bool switchedCurrentAccount)
        {
            if (switchedCurrentAccount)
            {
                return;
            }

            if (removedCurrentAccount && _dataStorageService.DataStorageUsers.Count - 1 > _accountIndex)
            {
                _accountIndex++;
                await ChangeAccount();
            }
            else
            {
                await LogoutAsync();
            }
        }

        public AbpAuthenticateModel AbpAuthenticateModel { get; set; }
    }
}
