/*
 * Handles registration of a carer who arrives through an activation link. InitializeAsync pulls
 * the activation code from the link's query and asks the onboarding service whether it is usable;
 * if it is not, the form is swapped for an error page. RegisterUser checks the form locally, sends
 * it to the server, and on success switches to the returned tenant and signs the user in with the
 * credentials just entered. Server-side rejections are shown through IsValid and ErrorMessage
 * instead of a dialog.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.CarerLink.Dto;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Services.Storage;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Onboarding;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.Views;

namespace Ralvavik.Belnetix.ViewModels.Onboarding
{
    public class OnboardingRegisterViewModel : XamarinViewModel
    {
        private readonly IOnboardingAppService _onboardingAppService;
        private readonly IAccountService _accountService;
        private readonly IApplicationContext _applicationContext;
        private readonly IDataStorageService _dataStorageService;

        private ICommand _registerUserCommand;
        public ICommand RegisterUserCommand =>
            _registerUserCommand ?? (_registerUserCommand =
                new AsyncHttpRequestCommand(RegisterUser));
        
        private ICommand _goBackCommand;
        public ICommand GoBackCommand =>
            _goBackCommand ?? (_goBackCommand =
                new AsyncHttpRequestCommand(GoBack));

        /// <summary>
        /// Bound directly by the form fields; the activation code and user name are written into
        /// this same instance before it is sent.
        /// </summary>
        private OnboardingRegisterCarerDto _carerDto = new OnboardingRegisterCarerDto();
        public OnboardingRegisterCarerDto CarerDto
        {
            get => _carerDto;
            set => SetProperty(ref _carerDto, value);
        }

        /// <summary>
        /// Starts true and is set false only when the server rejects the registration; nothing here
        /// sets it back to true.
        /// </summary>
        private bool _isValid = true;
        public bool IsValid
        {   
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        private bool _showRegisterForm = true;
        public bool ShowRegisterForm
        {
            get => _showRegisterForm;
            set => SetProperty(ref _showRegisterForm, value);
        }

        private bool _showErrorPage;
        public bool ShowErrorPage
        {
            get => _showErrorPage;
            set => SetProperty(ref _showErrorPage, value);
        }

        private bool _termsAccepted;
        public bool TermsAccepted
        {
            get => _termsAccepted;
            set => SetProperty(ref _termsAccepted, value);
        }

        public OnboardingRegisterViewModel(
            IOnboardingAppService onboardingAppService, 
            IAccountService accountService, 
            IApplicationContext applicationContext,
            IDataStorageService dataStorageService)
        {
            _onboardingAppService = onboardingAppService;
            _accountService = accountService;
            _applicationContext = applicationContext;
            _dataStorageService = dataStorageService;
        }

        /// <summary>
        /// The navigation data must be a Uri: any other type throws on the cast, and null fails at
        /// uri.Query.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            var uri = (Uri) navigationData;
            // Takes the first run of exactly 30 consecutive uppercase letters from the query; with
            // no such run, the code is empty and is still sent to the server check.
            CarerDto.ActivationCode = Regex.Match(uri.Query, @"(?!c=)[A-Z]{30}").Value;

            await CheckActivationCode();
        }

        /// <summary>
        /// Only a false result changes the UI; a true result leaves the register form showing. This
        /// check runs without the busy wrapper.
        /// </summary>
        private Task CheckActivationCode()
        {
            return WebRequestExecuter.Execute(
                () => _onboardingAppService.CheckActivationCode(CarerDto.ActivationCode),
                result =>
                {
                    if (!result)
                    {
                        ShowRegisterForm = false;
                        ShowErrorPage = true;
                    }

                    return Task.CompletedTask;
                });
        }

        private Task RegisterUser()
        {
            // The email doubles as the login name, so it is copied into UserName before
            // normalizing and validating; the sign-in below then uses it.
            CarerDto.UserName = CarerDto.EmailAddress;
            CarerDto.Normalize();

            bool valid = Validate(CarerDto);

            if (!valid)
            {
                return Task.CompletedTask;
            }

            return SetBusyAsync(() =>
                WebRequestExecuter.Execute(
                    () => _onboardingAppService.RegisterOnboardingUser(CarerDto),
                    async result =>
                    {
                        if (!result.Success)
                        {
                            IsValid = false;
                            ErrorMessage = result.ErrorMessage;
                        }
                        else
                        {
                            // The tenant is switched before signing in, and user configuration is
                            // loaded only after the login call completes.
                            _applicationContext.SetAsTenant(result.TenancyName, result.TenantId);
                            _accountService.AbpAuthenticateModel.UserNameOrEmailAddress = CarerDto.UserName;
                            _accountService.AbpAuthenticateModel.Password = CarerDto.Password;
                            await _accountService.LoginUserAsync();
                            await UserConfigurationManager.GetAsync();
                        }
                    })
            );
        }

        /// <summary>
        /// Users who already have stored accounts return to the main view; with none stored, the
        /// app goes to the login screen.
        /// </summary>
        private Task GoBack()
        {
            if (_dataStorageService.DataStorageUsers.Count > 0)
            {
                return NavigationService.SetMainPage<MainView>();
            }
            
            return NavigationService.SetMainPage<LoginView>();
        }

        /// <summary>
        /// Gathers both the required-field message and any data-annotation messages, then shows
        /// them joined by newlines in a single warning.
        /// </summary>
        private bool Validate(OnboardingRegisterCarerDto input)
        {
            var messages = new List<string>();

            if (string.IsNullOrEmpty(input.UserName) || string.IsNullOrEmpty(input.Surname) ||
                string.IsNullOrEmpty(input.Name) || string.IsNullOrEmpty(input.EmailAddress) || string.IsNullOrEmpty(input.Password))
            {
                messages.Add(L.Localize("OneOrMoreOfRequiredFieldsEmpty"));
            }

            var validatorResult = DataAnnotationsValidator.Validate(input);
            
            if(!validatorResult.IsValid)
            {
                messages.Add(validatorResult.ConsolidatedMessage);
            }

            if (messages.Any())
            {
                UserDialogHelper.Warn(string.Join(Environment.NewLine, messages), LocalizationSource.RemoteTranslation);
                return false;
            }

            return true;
        }
    }
}
