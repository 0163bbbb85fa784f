/*
 * Confirms an email address from a link. InitializeAsync takes the code from the link's query
 * string and stores it in _queryParams. PageAppearingAsync, run by PageAppearingCommand, ends any
 * current session and sends that code to the account service. A successful activation sets
 * Confirmed and signs the user in through the confirmation link, while a failed one sets
 * InvalidEmailConfirmationCode for the view. InitializeAsync must run before the page appears,
 * because the stored code is only read at that point.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Authorization.Accounts;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    public class ConfirmEmailViewModel : XamarinViewModel
    {
        #region Fields
        private ICommand _pageAppearingCommand;
        private bool _invalidEmailConfirmationCode;
        private bool _confirmed;
        /// <summary>
        /// Holds the raw value of the link's "c" query parameter. It stays null until
        /// InitializeAsync finds a Uri that carries it.
        /// </summary>
        private string _queryParams;
        private readonly IAccountAppService _accountAppService;
        private readonly IAccountService _accountService;
        private readonly IAccessTokenManager _accessTokenManager;
        #endregion

        #region Access / Mutator methods
        public ICommand PageAppearingCommand
        {
            get => _pageAppearingCommand ??= new AsyncCommandWithErrorTracking(PageAppearingAsync);
        }

        public bool InvalidEmailConfirmationCode
        {
            get => _invalidEmailConfirmationCode;
            set => SetProperty(ref _invalidEmailConfirmationCode, value);
        }

        public bool Confirmed
        {
            get => _confirmed;
            set => SetProperty(ref _confirmed, value);
        }
        #endregion

        #region
        public ConfirmEmailViewModel(IAccountAppService accountAppService,
                                     IAccountService accountService,
                                     IAccessTokenManager accessTokenManager)
        {
            _accountAppService = accountAppService;
            _accountService = accountService;
            _accessTokenManager = accessTokenManager;
        }

        public async override Task InitializeAsync(object navigationData)
        {
            // For setting viewmodel-specific startup parameters
            if (navigationData != null && navigationData.GetType() == typeof(Uri))
            {
                // The check above is an exact type match, so only a plain Uri is read. Any other
                // navigation data leaves the code null, and activation is later skipped.
                var uri = (Uri)navigationData;

                NameValueCollection queryDictionary = HttpUtility.ParseQueryString(uri.Query);
                // For "?c=abc" this yields "abc". A missing key gives null, and a repeated key
                // such as "?c=a&c=b" gives the joined "a,b".
                _queryParams = queryDictionary["c"];
            }

            // NOTE: Due to some strange reason, when app starts in release mode from link, modal receives "Push" and "ResetPopupStack" events
            // that are telling modal host to go back.
            await Task.Delay(1000);
        }

        public async Task PageAppearingAsync()
        {
            // A session already open on the device is logged out first, so the login made after
            // activation is the only one left.
            if (_accessTokenManager.AuthenticateResult != null)
            {
                await _accountService.LogoutAsync();
            }

            await ActivateEmail(_queryParams);
        }

        /// <summary>
        /// To confirm the user's email address
        /// Used backend: AccountAppService.ActivateEmail
        /// </summary>
        private async Task ActivateEmail(string queryParams)
        {
            // Without a code nothing is sent and neither flag changes, so the page shows neither
            // the confirmed nor the invalid state.
            if (string.IsNullOrEmpty(queryParams))
            {
                return;
            }

            var activationInput = new ActivateEmailInput
            {
                c = queryParams
            };

            await SetBusyAsync(async () => await WebRequestExecuter.Execute(async () => await _accountAppService.ActivateEmail(activationInput),
                async () =>
                {
                    // Confirmed is raised before the login call, so the view can show success
                    // while the login is still running.
                    Confirmed = true;
                    await _accountService.LoginUserByConfirmationLinkAsync(activationInput);
                },
                exception =>
                {
                    // The flag is set for the view, and then the exception is rethrown rather than
                    // swallowed, so it carries on past this handler.
                    InvalidEmailConfirmationCode = true;
                    throw exception;
                },
                null,
                true
            ));
        }
        #endregion
    }
}
