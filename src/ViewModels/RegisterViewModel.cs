/*
 * Runs a three-page carer registration. NextAsync sends the activation code to the server, stores
 * the returned tenant id and code name, and moves from the first page to the second when the code
 * is valid. RegisterAndLink then validates CarerDto locally, switches the app to that tenant, and
 * registers and links the carer. On success it shows the third page and records analytics events.
 * The three Show*Page flags are the only page state, and RegisterAndLink needs a successful
 * NextAsync first because it reads _tenantId.Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.CarerLink;
using Ralvavik.Belnetix.CarerLink.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Services.Mixpanel;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Validations;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    public class RegisterViewModel : XamarinViewModel
    {
        private readonly ICarerLinkAppService _carerLinkAppService;
        private readonly IApplicationContext _applicationContext;
        private readonly INavigationService _navigationService;
        private ICommand _nextCommand;
        private ICommand _registerAndLinkCommand;
        private ICommand _cancelCommand;
        private ICommand _goToLoginCommand;
        /// <summary>
        /// Stays null until NextAsync stores a result, and .Value throws InvalidOperationException
        /// while it is null.
        /// </summary>
        private int? _tenantId;
        private string _tenancyCodeName;
        private RegisterCarerDto _carerDto = new RegisterCarerDto();
        private bool _showSecondPage;
        private bool _isValidEmailAddress = true;
        private bool _showFirstPage = true;
        /// <summary>
        /// Starts true so that no code error is shown before the first check.
        /// </summary>
        private bool _isValid = true;
        private bool _activationCodePresent;
        private string _activationCode;
        private bool _termsAccepted;
        private string _tenantName;
        private string _errorMessage;
        private bool _showThirdPage;

        public RegisterViewModel(ICarerLinkAppService carerLinkAppService, IApplicationContext applicationContext, INavigationService navigationService)
        {
            _carerLinkAppService = carerLinkAppService;
            _applicationContext = applicationContext;
            _navigationService = navigationService;
        }

        public ICommand NextCommand =>
            _nextCommand ?? (_nextCommand = new AsyncHttpRequestCommand(NextAsync));

        public ICommand RegisterAndLinkCommand =>
            _registerAndLinkCommand ?? (_registerAndLinkCommand = new AsyncHttpRequestCommand(RegisterAndLink));

        public ICommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new AsyncHttpRequestCommand(Cancel));

        public ICommand GoToLoginCommand =>
            _goToLoginCommand ?? (_goToLoginCommand = new AsyncHttpRequestCommand(GoToLogin));

        public RegisterCarerDto CarerDto
        {
            get => _carerDto;
            set => SetProperty(ref _carerDto, value);
        }

        public bool IsValidEmailAddress
        {
            get => _isValidEmailAddress;
            set => SetProperty(ref _isValidEmailAddress, value);
        }

        public bool ShowFirstPage
        {
            get => _showFirstPage;
            set => SetProperty(ref _showFirstPage, value);
        }

        public bool ShowSecondPage
        {
            get => _showSecondPage;
            set => SetProperty(ref _showSecondPage, value);
        }

        public bool IsValid
        {
            get => _isValid;
            set => SetProperty(ref _isValid, value);
        }

        public bool ActivationCodePresent
        {
            get => _activationCodePresent;
            set => SetProperty(ref _activationCodePresent, value);
        }

        public string ActivationCode
        {
            get => _activationCode;
            set
            {
                // The code is stored upper-cased, so "g12ab" becomes "G12AB". A null value throws
                // at ToUpper. The callback refreshes ActivationCodePresent only when the stored
                // value actually changes.
                SetProperty(ref _activationCode, value.ToUpper(), () => { ActivationCodePresent = !string.IsNullOrEmpty(value); });
            }
        }

        public bool TermsAccepted
        {
            get => _termsAccepted;
            set => SetProperty(ref _termsAccepted, value);
        }

        public string TenantName
        {
            get => _tenantName;
            set => SetProperty(ref _tenantName, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public bool ShowThirdPage
        {
            get => _showThirdPage;
            set => SetProperty(ref _showThirdPage, value);
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Setting true and then false forces a change notification for false, which
            // SetProperty would skip if only the default false were assigned.
            ActivationCodePresent = true;
            ActivationCodePresent = false;

            return Task.CompletedTask;
        }

        private async Task Cancel()
        {
            // When going back yields null, MainView becomes the root page instead.
            if (await NavigationService.GoBackAsync() is null)
            {
                await NavigationService.SetMainPage<MainView>();
            }
        }

        private Task GoToLogin()
        {
            return _navigationService.SetMainPage<LoginView>();
        }

        private async Task RegisterAndLink()
        {
            await SetBusyAsync(async () =>
            {
                // The username is copied from the email before validation, so the required-field
                // check on UserName passes whenever an email is given.
                CarerDto.UserName = CarerDto.EmailAddress;
                CarerDto.Normalize();

                var validInput = Validate(CarerDto);
                if (!validInput)
                {
                    return;
                }

                //force a refresh in case attributes like username have been updated
                RaisePropertyChanged(() => CarerDto);

                var input = new RegisterAndLinkCarerDto()
                {
                    CarerCode = ActivationCode,
                    User = CarerDto,
                    TenantId = _tenantId.Value,
                };

                // The app switches to the validated tenant before the request so the call runs
                // under it, and the switch is not undone when the request fails.
                _applicationContext.SetAsTenant(_tenancyCodeName, _tenantId.Value);

                await WebRequestExecuter.Execute(
                    async () => await _carerLinkAppService.RegisterAndLinkCarerToChildOrGroup(input),
                    result =>
                    {
                        // Track Register & Groep linked event (Mixpanel)
                        var mixpanelService = DependencyResolver.IocManager.Resolve<IMixpanelService>();
                        mixpanelService.TrackAsync("Account created", result.UserId, new
                        {
                            accepted_privacy_statement = true,
                            devicetype = "Carer",
                            datetime = DateTime.Now.ToString(),
                            accepted_terms = true
                        });

                        mixpanelService.TrackAsync("Joined group", result.UserId, new
                        {
                            devicetype = "Carer",
                            datetime = DateTime.Now.ToString(),
                            registercodeused_isgroupcode = input.CarerCode.ToLower().StartsWith("g"),
                            registercodeused_ischildcode = input.CarerCode.ToLower().StartsWith("k"),
                        });

                        // Hiding the first two pages and showing the third is the only place the
                        // flow reaches its final page.
                        ShowFirstPage = false;
                        ShowSecondPage = false;
                        ShowThirdPage = true;

                        // The server's LinkedToGroup flag decides whether the log entry records
                        // GroupCode or ChildCode.
                        AppCenterLog(input.TenantId, input.User.UserName, result.LinkedToGroup);

                        return Task.CompletedTask;
                    });
            });
        }

        /// <summary>
        /// Both checks can add a message, so one warning may list the required-field notice and the
        /// data-annotation errors on separate lines.
        /// </summary>
        private bool Validate(RegisterCarerDto input)
        {
            var messages = new List<string>();
            if (string.IsNullOrEmpty(input.UserName)
                || string.IsNullOrEmpty(input.Surname)
                || string.IsNullOrEmpty(input.Name)
                || string.IsNullOrEmpty(input.EmailAddress)
                || string.IsNullOrEmpty(input.Password))
            {
                messages.Add(L.Localize("OneOrMoreOfRequiredFieldsEmpty"));
            }

            DataAnnotationsValidationResult validationResult = DataAnnotationsValidator.Validate(input);

            if (!validationResult.IsValid)
            {
                messages.Add(validationResult.ConsolidatedMessage);
            }

            if (messages.Any())
            {
                UserDialogHelper.Warn(string.Join(System.Environment.NewLine, messages), LocalizationSource.RemoteTranslation);
                return false;
            }

            return true;
        }

        /**
         * Log to AppCenter with tenant id, user name & if registered with a group or child code.
         */
        private void AppCenterLog(int tenantId, string userName, bool registeredWithGroupCode)
        {
            // All values are sent as strings, and the tenant id is formatted with ToString.
            var eventProperties = new Dictionary<string, string>
            {
                { "TenantId", tenantId.ToString() },
                { "UserName", userName},
                { "RegisterMode", registeredWithGroupCode ? "GroupCode" : "ChildCode" }
            };
            Analytics.TrackEvent("UserRegistered", eventProperties);
        }

        /// <summary>
        /// Sends only the activation code, and the result alone decides which page is shown next.
        /// </summary>
        private Task NextAsync()
        {
            return SetBusyAsync(() =>
            {
                var input = new ValidateCarerCodeInputDto
                {
                    CarerCode = ActivationCode
                };

                return WebRequestExecuter.Execute(
                    () => _carerLinkAppService.ValidateCarerOrGroupCodeBeforeRegister(input),
                    result =>
                    {
                        // Every field is overwritten on each call, even for an invalid code, so
                        // the last response decides the tenant used later. An invalid code keeps
                        // the first page visible with the server's ErrorMessage.
                        IsValid = result.IsValid;
                        ErrorMessage = result.ErrorMessage;
                        TenantName = result.TenantName;
                        _tenantId = result.TenantId;
                        _tenancyCodeName = result.TenancyCodeName;
                        ShowFirstPage = !result.IsValid;
                        ShowSecondPage = result.IsValid;

                        return Task.CompletedTask;
                    });
            });
        }
    }
}
