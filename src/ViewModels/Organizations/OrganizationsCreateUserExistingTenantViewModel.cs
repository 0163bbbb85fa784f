/*
 * Runs the registration screen for a user joining an organization whose tenant already exists.
 * InitializeAsync copies the organization data passed in by navigation into UserInput.
 * RegisterUser copies the email into the user name, normalizes and validates the entered
 * RegisterCarerDto, attaches it to UserInput and sends the whole object to the onboarding service
 * in one request. On success it records an analytics event and swaps two visibility flags, so the
 * view hides the form and shows a completion panel. InitializeAsync is expected to run first,
 * because otherwise UserInput is sent without any organization fields.
 */
using Abp.ObjectMapping;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.CarerLink.Dto;
using Ralvavik.Belnetix.Onboarding;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Services.Mixpanel;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Xamarin.Forms.Internals;
using System.Collections.Generic;
using System.Linq;
using System;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Views.Organizations;
using Ralvavik.Belnetix.Validations;

namespace Ralvavik.Belnetix.ViewModels.Organizations
{
    [Preserve(AllMembers = true)]
    public class OrganizationsCreateUserExistingTenantViewModel : XamarinViewModel
    {
        /// <summary>
        /// The form starts visible and the completion panel starts hidden, and only a successful
        /// registration flips both.
        /// </summary>
        private bool _showAccountRegisterStackLayout = true;
        private bool _showRegisterCompleteStackLayout;
        private bool _termsAccepted;

        /// <summary>
        /// Each command is built on first access through ??= and then reused, so every binding gets
        /// the same instance.
        /// </summary>
        public ICommand RegisterUserCommand => _registerUserCommand ??=
            new AsyncHttpRequestCommand(RegisterUser);
        ICommand _registerUserCommand;

        public ICommand GoToLoginCommand => _goToLoginCommand ??=
            new AsyncHttpRequestCommand(GoToLogin);
        ICommand _goToLoginCommand;

        public ICommand AccountRegisterGoBackCommand => _accountRegisterGoBackCommand ??=
            new AsyncHttpRequestCommand(AccountRegisterGoBack);
        ICommand _accountRegisterGoBackCommand;

        public bool ShowAccountRegisterStackLayout
        {
            get => _showAccountRegisterStackLayout;
            set => SetProperty(ref _showAccountRegisterStackLayout, value);
        }

        public bool ShowRegisterCompleteStackLayout
        {
            get => _showRegisterCompleteStackLayout;
            set => SetProperty(ref _showRegisterCompleteStackLayout, value);
        }

        public OrganizationCreateNewTenantDto UserInput
        {
            get => _userInput;
            set => SetProperty(ref _userInput, value);
        }
        private OrganizationCreateNewTenantDto _userInput = new OrganizationCreateNewTenantDto();

        public RegisterCarerDto UserToRegister
        {
            get => _userToRegister;
            set => SetProperty(ref _userToRegister, value);
        }
        private RegisterCarerDto _userToRegister = new RegisterCarerDto();

        public bool TermsAccepted
        {
            get => _termsAccepted;
            set => SetProperty(ref _termsAccepted, value);
        }

        private readonly IOnboardingAppService _onboardingAppService;
        private readonly IAccountService _accountService;
        private readonly IApplicationContext _applicationContext;
        private readonly INavigationService _navigationService;
        private readonly IMixpanelService _mixpanelService;

        public OrganizationsCreateUserExistingTenantViewModel(
            IOnboardingAppService onboardingAppService,
            IAccountService accountService,
            IApplicationContext applicationContext,
            INavigationService navigationService,
            IMixpanelService mixpanelService)
        {
            _onboardingAppService = onboardingAppService;
            _accountService = accountService;
            _applicationContext = applicationContext;
            _navigationService = navigationService;
            _mixpanelService = mixpanelService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The direct cast throws for any payload that is not an OrganizationDataDto, and a
            // null payload fails on the next line.
            var input = (OrganizationDataDto)navigationData;

            UserInput.OrganizationName = input.TenantName;
            UserInput.OrganizationCode = input.Code;
            UserInput.TypeIsOther = input.TypeIsOther;
            UserInput.TenantId = input.TenantId;

            // The member assignments above bypass SetProperty, so the whole object is raised for
            // bindings to refresh.
            RaisePropertyChanged(() => UserInput);

            return Task.CompletedTask;
        }

        private Task GoToLogin()
        {
            // Replaces the main page with the login view instead of pushing it, so this screen
            // cannot be returned to with back navigation.
            return NavigationService.SetMainPage<LoginView>(null, true);
        }

        private Task AccountRegisterGoBack()
        {
            return NavigationService.GoBackAsync();
        }

        private Task RegisterUser()
        {
            return SetBusyAsync(async () =>
            {
                // The email doubles as the user name, and it is copied before Normalize and
                // Validate run so both of them see it.
                UserToRegister.UserName = UserToRegister.EmailAddress;
                UserToRegister.Normalize();

                var validInput = await Validate(UserToRegister);

                // Invalid input stops here before any request is made, and Validate has already
                // shown any annotation warning.
                if (!validInput)
                {
                    return;
                }

                // Re-raised because the steps above changed UserToRegister in place, and bindings
                // would not otherwise notice.
                RaisePropertyChanged(() => UserToRegister);

                // The user is nested inside the organization DTO, so one service call carries both
                // the user and the tenant data.
                UserInput.User = UserToRegister;

                await WebRequestExecuter.Execute(
                    () => _onboardingAppService.CreateNewUserExistingTenant(UserInput),
                    result =>
                    {
                        // The tracking task is not awaited, so the layout switch below happens
                        // without waiting for analytics.
                        _mixpanelService.TrackAsync("Account created", result.UserId, new { Confirmed = true, UserType = "Staff", RecordTime = DateTime.Now.ToString(), IsParent = false });

                        ShowAccountRegisterStackLayout = false;
                        ShowRegisterCompleteStackLayout = true;

                        return Task.CompletedTask;
                    });

            });
        }

        private async Task<bool> Validate(RegisterCarerDto input)
        {
            // At most one entry is ever added, because the annotation result already arrives as a
            // single consolidated message.
            var errors = new List<string>();

            var validationResult = DataAnnotationsValidator.Validate(input);
            if (!validationResult.IsValid)
            {
                errors.Add(validationResult.ConsolidatedMessage);
            }

            if (errors.Any())
            {
                // Only annotation failures show a warning here, and the password check further
                // down returns false without one.
                UserDialogHelper.Warn(string.Join(
                    Environment.NewLine,
                    errors), LocalizationSource.RemoteTranslation);

                return false;
            }

            // The complexity check runs only after the annotations pass, and it reads
            // UserToRegister rather than the input parameter; from RegisterUser these are the same
            // object.
            var passwordIsComplex = await _accountService.CheckPasswordForComplexity(UserToRegister.Password);

            if (!passwordIsComplex)
            {
                return false;
            }

            return true;
        }
    }
}
