/*
 * Runs an OAuth2 login against an external provider and turns the result into an app session.
 * LoginWithMoo fetches the provider settings, builds the authenticator held in OAuthManager and
 * shows the login page. The redirect URI, raised through OAuthManager.OnAuthCompletedEvent,
 * reaches OnAuthCompleted, which exchanges the code with the server. If the server returns
 * organisations, the user picks one and ChooseOrganisation repeats the exchange with the cache key
 * and the chosen key. Otherwise, or after that choice, FinishMooAuthenticate hands the tokens to
 * the account service. The request model and cache key are kept on the singleton between these
 * steps, so ChooseOrganisation relies on OnAuthCompleted having run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using Abp.Dependency;
using Abp.Extensions;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Iconize;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Authorization.Accounts;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;
using Ralvavik.Belnetix.Core;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Moo;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Services.Account
{
    /// <summary>
    /// Registered as a singleton, so its handlers and fields persist across login attempts.
    /// </summary>
    public class OAuthService : IOAuthService, ISingletonDependency
    {
        private readonly IAccountService _accountService;
        private readonly ProxyTokenAuthControllerService _tokenAuthControllerService;


        public OAuthService(IAccountService accountService, ProxyTokenAuthControllerService tokenAuthControllerService)
        {
            _accountService = accountService;
            _tokenAuthControllerService = tokenAuthControllerService;
        }

        public async Task LoginWithMoo()
        {
            UserDialogs.Instance.ShowLoading(L.Localize("LoadWithThreeDot"));
            await WebRequestExecuter.Execute(
                async () => await _tokenAuthControllerService.GetExternalAuthenticationProviderHeutink(),
                result =>
                {
                    // Each login replaces the previous authenticator. The client id and endpoints
                    // come from the server, and the redirect URI given here is sent again as
                    // ReturnUrl in OnAuthCompleted.
                    OAuthManager.Authenticator = new OAuth2Authenticator(
                        result.ClientId,
                        null,
                        "user.signin,resapi.user.self.read",
                        new Uri(result.LoginUrl),
                        new Uri("nl.ralvavik.schoolapp2:/oauth2redirect"),
                        new Uri(result.TokenUrl));

                    OAuthManager.Authenticator.CreateRequestQueryParameters(null);

                    // Removing before adding leaves exactly one subscription. This matters most
                    // for OAuthManager.OnAuthCompletedEvent, which outlives each authenticator;
                    // without it, a repeated login would run OnAuthCompleted once for every
                    // earlier attempt.
                    OAuthManager.Authenticator.Completed -= OnCompletedFunction;
                    OAuthManager.Authenticator.Completed += OnCompletedFunction;
                    OAuthManager.OnAuthCompletedEvent -= OnAuthCompletedFunction;
                    OAuthManager.OnAuthCompletedEvent += OnAuthCompletedFunction;

                    var presenter = new OAuthLoginPresenter();
                    presenter.Login(OAuthManager.Authenticator);

                    return Task.CompletedTask;
                }, null, () =>
                {
                    // On iOS the loading dialog is hidden here and OnAuthCompleted shows it again.
                    // On other platforms it is hidden by OnCompletedFunction or after the code
                    // exchange.
                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                });
        }

        private void OnAuthCompletedFunction(object s, Uri p)
        {
            // The event handler cannot await, so the exchange task is started and passed to
            // SafeFireAndForgetWithErrorTracking instead of being awaited.
            OnAuthCompleted(p).SafeFireAndForgetWithErrorTracking();
        }

        private void OnCompletedFunction(object s, AuthenticatorCompletedEventArgs p)
        {
            UserDialogs.Instance.HideLoading();
        }

        MooExternalAuthenticateModel mooExternalAuthenticateModel { get; set; }
        string cacheKey { get; set; }

        private async Task OnAuthCompleted(Uri url)
        {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                UserDialogs.Instance.ShowLoading(L.Localize("LoadWithThreeDot"));
            }

            // ParseQueryString returns null for a missing key, so a redirect without a code
            // parameter sends a null ProviderAccessCode.
            var parsedQuery = HttpUtility.ParseQueryString(url.Query);
            var code = parsedQuery["code"];

            // Kept in a property because ChooseOrganisation reuses this same instance and adds the
            // cache key and the chosen organisation to it.
            mooExternalAuthenticateModel = new MooExternalAuthenticateModel()
            {
                AuthProvider = "Heutink",
                ProviderAccessCode = code,
                ReturnUrl = "nl.ralvavik.schoolapp2:/oauth2redirect",
                SingleSignIn = true,
                IsOriginWebportal = false
            };

            await WebRequestExecuter.Execute(
                async () => await _tokenAuthControllerService.ExternalAuthenticateHeutinkOrganisation(mooExternalAuthenticateModel),
                async result =>
                {
                    if (result.Organisations != null)
                    {
                        // Kept for ChooseOrganisation, which sends it back together with the
                        // chosen organisation key.
                        cacheKey = result.CacheKey;
                        var actionSheetOptions = new List<ActionSheetOption>();
                        foreach (var organisation in result.Organisations)
                        {
                            // Each foreach iteration has its own organisation variable, so every
                            // option calls ChooseOrganisation with its own key.
                            actionSheetOptions.Add(new ActionSheetOption(organisation.Name, async () => await ChooseOrganisation(organisation.Key)));
                        }

                        // ActionSheet returns without waiting for a choice, and ChooseOrganisation
                        // shows the loading dialog again when an option is picked. Cancel carries
                        // no action, so cancelling ends the login with no further request.
                        UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                        {
                            Title = L.Localize("ChooseSchool"),
                            Options = actionSheetOptions,
                            Cancel = new ActionSheetOption(L.Localize("Cancel"))
                        });
                    } else
                    {
                        await FinishMooAuthenticate(result);
                    }
                },
                null, () =>
                {
                    UserDialogs.Instance.HideLoading();
                });
        }

        private async Task ChooseOrganisation(Guid organisationKey)
        {
            UserDialogs.Instance.ShowLoading(L.Localize("LoadWithThreeDot"));

            mooExternalAuthenticateModel.CacheKey = cacheKey;
            mooExternalAuthenticateModel.ChosenOrganisationKey = organisationKey;

            await WebRequestExecuter.Execute(
                async () => await _tokenAuthControllerService.ExternalAuthenticateHeutink(mooExternalAuthenticateModel),
                async result =>
                {
                    await FinishMooAuthenticate(result);
                },
                null, () =>
                {
                    UserDialogs.Instance.HideLoading();
                }, false);
        }

        private async Task FinishMooAuthenticate(MooExternalAuthenticateResultModel result)
        {
            // An unknown tenant only shows an alert, and no session is created.
            if (result.TenantUnknown)
            {
                await UserDialogs.Instance.AlertAsync(L.Localize("NoSchoolWappsTenantKnown"));
            }
            else
            {
                var authenticateResult = new AbpAuthenticateResultModel()
                {
                    AccessToken = result.AccessToken,
                    RefreshToken = result.RefreshToken,
                    RefreshTokenExpireDate = DateTime.Now.Add(AppConsts.RefreshTokenExpiration).ToDayEnd()
                };

                await _accountService.FinishAuthenticate(authenticateResult);
            }
        }

    }
}
