/*
 * Walks a new organization through creating its own tenant and first admin account, as a single
 * page whose panels are shown and hidden in turn. InitializeAsync reads the organization data
 * passed in and picks the first panel: the start-with-Moo panel when the school is a Moo client,
 * otherwise the tenancy name panel. The flow then moves through tenancy name, account registration
 * and an overview; each forward step validates first and only switches panels when its checks
 * pass. RegisterUser creates the tenant on the server and records the new tenant and credentials
 * for login. It then shows the welcome panel, from which GoToLogin opens the login page. UserInput
 * is the object that collects everything sent to CreateTenant, and UserToRegister is attached to
 * it during registration.
 */
using Abp.Dependency;
using Ralvavik.Belnetix.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.UI;
using Acr.UserDialogs;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Groups;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.CarerLink.Dto;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Onboarding;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.Organizations.Dto;
using Ralvavik.Belnetix.Services.Mixpanel;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Users;
using Ralvavik.Belnetix.Views;

namespace Ralvavik.Belnetix.ViewModels.Organizations
{
    public class OrganizationsCreateNewTenantViewModel : XamarinViewModel
    {
        private ICommand _mooLoginUserAsyncCommand;
        /// <summary>
        /// Each command is created on first access and cached; the HTTP-request commands wrap the
        /// async steps that call services, and the plain Commands only flip panel flags.
        /// </summary>
        public ICommand MooLoginUserAsyncCommand => _mooLoginUserAsyncCommand ?? (_mooLoginUserAsyncCommand = new AsyncHttpRequestCommand(MooLoginUserAsync));

        private ICommand _startWithMooGoNextCommand;
        public ICommand StartWithMooGoNextCommand => _startWithMooGoNextCommand ?? (_startWithMooGoNextCommand = new Command(StartWithMooGoNext));

        private ICommand _goBackToStartWithMooCommand;
        public ICommand GoBackToStartWithMooCommand => _goBackToStartWithMooCommand ?? (_goBackToStartWithMooCommand = new Command(GoBackToStartWithMoo));

        private ICommand _goBackToCreateGroupStartCommand;
        public ICommand GoBackToCreateGroupStartCommand => _goBackToCreateGroupStartCommand?? (_goBackToCreateGroupStartCommand = new AsyncHttpRequestCommand(GoBackToCreateGroupStart));

        private ICommand _tenancyNameGoNextCommand;
        public ICommand TenancyNameGoNextCommand => _tenancyNameGoNextCommand ?? (_tenancyNameGoNextCommand = new AsyncHttpRequestCommand(TenancyNameGoNext));

        private ICommand _registerGoBackCommand;
        public ICommand RegisterGoBackCommand => _registerGoBackCommand ?? (_registerGoBackCommand = new Command(RegisterGoBack));

        private ICommand _registerGoNextCommand;
        public ICommand RegisterGoNextCommand => _registerGoNextCommand ?? (_registerGoNextCommand = new AsyncHttpRequestCommand(RegisterGoNext));

        private ICommand _overviewGoBackCommand;
        public ICommand OverviewGoBackCommand => _overviewGoBackCommand ?? (_overviewGoBackCommand = new Command(OverviewGoBack));

        private ICommand _registerUserCommand;
        public ICommand RegisterUserCommand => _registerUserCommand ?? (_registerUserCommand = new AsyncHttpRequestCommand(RegisterUser));

        private ICommand _goToLoginCommand;
        public ICommand GoToLoginCommand => _goToLoginCommand ?? (_goToLoginCommand = new AsyncHttpRequestCommand(GoToLogin));

        /// <summary>
        /// The Show...StackLayout flags act as the step state of the page; each navigation method
        /// sets one of them false and the next one true, so normally only one panel is visible.
        /// </summary>
        private bool _showStartWithMooStackLayout = false;
        public bool ShowStartWithMooStackLayout
        {
            get => _showStartWithMooStackLayout;
            set => SetProperty(ref _showStartWithMooStackLayout, value);
        }

        private bool _schoolIsKnownInMoo = false;
        public bool SchoolIsKnownInMoo
        {
            get => _schoolIsKnownInMoo;
            set => SetProperty(ref _schoolIsKnownInMoo, value);
        }

        private bool _showAccountOverviewStackLayout = false;
        public bool ShowAccountOverviewStackLayout
        {
            get => _showAccountOverviewStackLayout;
            set => SetProperty(ref _showAccountOverviewStackLayout, value);
        }

        /// <summary>
        /// The tenancy name panel is the default first step; InitializeAsync hides it only when the
        /// school is a Moo client.
        /// </summary>
        private bool _showTenancyNameStackLayout = true;
        public bool ShowTenancyNameStackLayout
        {
            get => _showTenancyNameStackLayout;
            set => SetProperty(ref _showTenancyNameStackLayout, value);
        }

        /// <summary>
        /// Starts true so no error shows before the first attempt; TenancyNameGoNext resets it to
        /// true on every try.
        /// </summary>
        private bool _tenancyNameIsValid = true;
        public bool TenancyNameIsValid
        {
            get => _tenancyNameIsValid;
            set => SetProperty(ref _tenancyNameIsValid, value);
        }

        private string _tenancyNameErrorMessage;
        public string TenancyNameErrorMessage
        {
            get => _tenancyNameErrorMessage;
            set => SetProperty(ref _tenancyNameErrorMessage, value);
        }

        private bool _groupNameIsValid = true;
        public bool GroupNameIsValid
        {
            get => _groupNameIsValid;
            set => SetProperty(ref _groupNameIsValid, value);
        }

        private bool _showAccountRegisterStackLayout = false;
        public bool ShowAccountRegisterStackLayout
        {
            get => _showAccountRegisterStackLayout;
            set => SetProperty(ref _showAccountRegisterStackLayout, value);
        }

        private OrganizationCreateNewTenantDto _userInput;
        public OrganizationCreateNewTenantDto UserInput
        {
            get => _userInput;
            set => SetProperty(ref _userInput, value);
        }

        /// <summary>
        /// Starts as an empty instance so the registration fields can bind before anything is
        /// entered; it is attached to UserInput only after validation passes.
        /// </summary>
        private RegisterCarerDto _userToRegister = new RegisterCarerDto();
        public RegisterCarerDto UserToRegister
        {
            get => _userToRegister;
            set => SetProperty(ref _userToRegister, value);
        }

        private bool _showOrganizationNameEntry;
        public bool ShowOrganizationNameEntry
        {
            get => _showOrganizationNameEntry;
            set => SetProperty(ref _showOrganizationNameEntry, value);
        }

        private bool _overviewIsBrin;
        public bool OverviewIsBrin
        {
            get => _overviewIsBrin;
            set => SetProperty(ref _overviewIsBrin, value);
        }

        private bool _overviewIsLrk;
        public bool OverviewIsLrk
        {
            get => _overviewIsLrk;
            set => SetProperty(ref _overviewIsLrk, value);
        }

        private bool _termsAccepted;
        public bool TermsAccepted
        {
            get => _termsAccepted;
            set => SetProperty(ref _termsAccepted, value);
        }

        private bool _showWelcomeStackLayout;
        public bool ShowWelcomeStackLayout
        {
            get => _showWelcomeStackLayout;
            set => SetProperty(ref _showWelcomeStackLayout, value);
        }

        private readonly IOnboardingAppService _onboardingAppService;
        private readonly IApplicationContext _applicationContext;
        private readonly IAccountService _accountService;
        private readonly IOAuthService _oAuthService;
        private readonly IMixpanelService _mixpanelService;
        private readonly INavigationService _navigationService;

        public OrganizationsCreateNewTenantViewModel(IOnboardingAppService onboardingAppService, IApplicationContext applicationContext, IAccountService accountService,
            IOAuthService oAuthService, IMixpanelService mixpanelService, INavigationService navigationService)
        {
            _onboardingAppService = onboardingAppService;
            _applicationContext = applicationContext;
            _accountService = accountService;
            _oAuthService = oAuthService;
            _mixpanelService = mixpanelService;
            _navigationService = navigationService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // navigationData must be an OrganizationDataDto; a null or other value makes the
            // property reads or the cast fail.
            var organizationData = (OrganizationDataDto)navigationData;

            UserInput = new OrganizationCreateNewTenantDto
            {
                OrganizationName = organizationData.TenantName,
                OrganizationCode = organizationData.Code,
                OrganizationType = organizationData.Type
            };

            // The organization name entry is only shown for type "3" without a code; for that case
            // TenancyNameGoNext also requires OrganizationName to be filled in.
            ShowOrganizationNameEntry = organizationData.Type == "3" && string.IsNullOrWhiteSpace(organizationData.Code);
            // Type "0" or "1" sets OverviewIsBrin and type "2" sets OverviewIsLrk; any other type
            // leaves both false.
            OverviewIsBrin = organizationData.Type == "0" || organizationData.Type == "1";
            OverviewIsLrk = organizationData.Type == "2";

            SchoolIsKnownInMoo = organizationData.SchoolIsMooClient;

            // Moo clients start on the Moo panel instead; StartWithMooGoNext and
            // GoBackToStartWithMoo move between it and the tenancy name panel.
            if (SchoolIsKnownInMoo)
            {
                ShowTenancyNameStackLayout = false;
                ShowStartWithMooStackLayout = true;
            }

            return Task.CompletedTask;
        }

        private async Task MooLoginUserAsync()
        {
            await _oAuthService.LoginWithMoo();
        }

        private void StartWithMooGoNext()
        {
            ShowStartWithMooStackLayout = false;
            ShowTenancyNameStackLayout = true;
        }

        private void GoBackToStartWithMoo()
        {
            ShowTenancyNameStackLayout = false;
            ShowStartWithMooStackLayout = true;
        }

        private async Task GoBackToCreateGroupStart()
        {
            // Uses the base NavigationService to leave this page, not the injected
            // _navigationService used by GoToLogin.
            await NavigationService.GoBackAsync();
        }

        private Task TenancyNameGoNext()
        {
            return SetBusyAsync(async () =>
            {
                // Cleared first so an error from an earlier attempt does not block this one; each
                // failing check below sets it false with its own message and stops.
                TenancyNameIsValid = true;

                if (ShowOrganizationNameEntry && string.IsNullOrWhiteSpace(UserInput.OrganizationName))
                {
                    TenancyNameIsValid = false;
                    TenancyNameErrorMessage = L.Localize("OrganizationNameCannotBeEmpty");
                    return;
                }

                // Blank or whitespace-only names are rejected here, before any server call.
                if (string.IsNullOrWhiteSpace(UserInput.TenancyName))
                {
                    TenancyNameIsValid = false;
                    TenancyNameErrorMessage = L.Localize("TenancyNameCannotBeEmpty");
                    return;
                }

                // A 10-character value starting with "G" whose characters are all uppercase
                // letters, such as "GABCDEFGHI", is treated as a group code. Because char.IsUpper
                // is false for digits, "G123456789" does not match and goes on to the server
                // check.
                if (UserInput.TenancyName.Length == 10 && UserInput.TenancyName.StartsWith("G") && UserInput.TenancyName.All(c => char.IsUpper(c)))
                {
                    await UserDialogs.Instance.AlertAsync(L.Localize("TenancyNameMightBeGroupCode"));
                    // After the alert the user is sent to the login page, leaving this flow
                    // entirely.
                    await NavigationService.SetMainPage<LoginView>(default, false);
                    return;
                }

                // Both results are checked in order, so when the name is both taken and invalid,
                // the invalid-format message is the one left shown.
                await WebRequestExecuter.Execute(() => _onboardingAppService.CheckTenancyName(UserInput.TenancyName), result =>
                {
                    if (!result.IsNotTaken)
                    {
                        TenancyNameIsValid = false;
                        TenancyNameErrorMessage = L.Localize("SchoolCodeTaken");
                    }

                    if (!result.IsValid)
                    {
                        TenancyNameIsValid = false;
                        TenancyNameErrorMessage = L.Localize("TenantName_Regex_Description");
                    }

                    return Task.CompletedTask;
                });

                // Only moves on when neither the local checks nor the server result set the flag
                // false; if the request fails without running the callback, the flag stays true
                // from the reset above.
                if (TenancyNameIsValid)
                {
                    ShowTenancyNameStackLayout = false;
                    ShowAccountRegisterStackLayout = true;
                }
            });
        }

        private void RegisterGoBack()
        {
            ShowAccountRegisterStackLayout = false;
            ShowTenancyNameStackLayout = true;
        }

        private Task RegisterGoNext()
        {
            return SetBusyAsync(async () =>
            {
                // The email address doubles as the user name, copied before Normalize and
                // validation so both fields are checked together.
                UserToRegister.UserName = UserToRegister.EmailAddress;
                UserToRegister.Normalize();

                // On failure Validate has already shown what is wrong, so this step simply stays
                // on the registration panel.
                var validInput = await Validate(UserToRegister);

                if (!validInput)
                {
                    return;
                }

                RaisePropertyChanged(() => UserToRegister);

                // The registered user becomes part of the tenant creation input that RegisterUser
                // later sends in one request.
                UserInput.User = UserToRegister;

                RaisePropertyChanged(() => UserInput);

                ShowAccountRegisterStackLayout = false;
                ShowAccountOverviewStackLayout = true;

                await Task.CompletedTask;
            });
        }

        /// <summary>
        /// Checks the data annotations on the DTO first, and only when those pass asks the account
        /// service whether the password is complex enough. The method returns true only when both
        /// checks succeed.
        /// </summary>
        private async Task<bool> Validate(RegisterCarerDto input)
        {
            var errors = new List<string>();

            var validationResult = DataAnnotationsValidator.Validate(input);

            if (!validationResult.IsValid)
            {
                // ConsolidatedMessage holds all annotation errors as one string, so the list has
                // at most one entry here.
                errors.Add(validationResult.ConsolidatedMessage);
            }

            if (errors.Any())
            {
                UserDialogHelper.Warn(string.Join(Environment.NewLine, errors), LocalizationSource.RemoteTranslation);
                return false;
            }

            // The password is read from UserToRegister, which is the same object RegisterGoNext
            // passes in as input.
            var accountActionResult = await _accountService.CheckPasswordForComplexity(UserToRegister.Password);

            if (!accountActionResult)
            {
                return false;
            }

            return true;
        }

        private void OverviewGoBack()
        {
            ShowAccountOverviewStackLayout = false;
            ShowAccountRegisterStackLayout = true;
        }

        /// <summary>
        /// Sends the collected UserInput, tenancy name and user included, to CreateTenant; the
        /// success callback runs only with the returned ActivateUserDto.
        /// </summary>
        private Task RegisterUser()
        {
            return SetBusyAsync(async () =>
            {
                await WebRequestExecuter.Execute<ActivateUserDto>(() => _onboardingAppService.CreateTenant(UserInput), result =>
                {
                    // The tracking call is not awaited, so the rest of the success path goes on
                    // without waiting for it.
                    _mixpanelService.TrackAsync("Account created", result.UserId, (true, "Admin", DateTime.Now.ToString(), false));

                    // The new tenant's name and id are set on the application context so the later
                    // login targets this tenant.
                    _applicationContext.SetAsTenant(UserInput.TenancyName, result.TenantId);

                    // The chosen user name and password are stored on the account service's
                    // authenticate model, ready for the login page opened by GoToLogin.
                    _accountService.AbpAuthenticateModel.UserNameOrEmailAddress = UserInput.User.UserName;
                    _accountService.AbpAuthenticateModel.Password = UserInput.User.Password;

                    // Every step panel is hidden explicitly, since the earlier steps may have left
                    // any of them visible, and only the welcome panel is shown.
                    ShowStartWithMooStackLayout = false;
                    ShowTenancyNameStackLayout = false;
                    ShowAccountRegisterStackLayout = false;
                    ShowAccountOverviewStackLayout = false;
                    ShowWelcomeStackLayout = true;

                    return Task.CompletedTask;
                });
            });
        }

        private async Task GoToLogin()
        {
            await _navigationService.SetMainPage<LoginView>(null, true);
        }
    }
}
