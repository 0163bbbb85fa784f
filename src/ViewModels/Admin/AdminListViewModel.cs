/*
 * Loads a customer's onboarding settings for direct access and group creation into radio-style
 * flags plus a school domain, and sends them back when the user saves. InitializeAsync fetches the
 * settings through the customer settings service and sets one flag in each group from the returned
 * enums. SaveSettings maps the flags back to enums, checks the domain when needed, and posts both
 * groups in one DTO. Changing a direct-access flag or the domain re-raises SaveButtonDisabled so
 * the view can re-evaluate it. Loading and saving both run inside SetBusyAsync and
 * WebRequestExecuter.Execute.
 */
using Acr.UserDialogs;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.SchoolSettings;
using System.Windows.Input;
using System.Threading.Tasks;
using Abp.Extensions;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.CustomerSettings;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Localization;

using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels.Admin
{
    public class AdminListViewModel : XamarinViewModel
    {
        private ICommand _saveSettingsCommand;

        private bool _allowDirectAccessWithDomainChecked = false;
        public bool AllowDirectAccessWithDomainChecked
        {
            get => _allowDirectAccessWithDomainChecked;
            // Besides storing the flag, the callback notifies listeners that SaveButtonDisabled
            // changed, since that value is derived from this flag and SchoolDomain.
            set => SetProperty(ref _allowDirectAccessWithDomainChecked, value, () => { RaisePropertyChanged(() => SaveButtonDisabled); } );
        }

        private string _schoolDomain = null;
        public string SchoolDomain
        {
            get => _schoolDomain;
            set => SetProperty(ref _schoolDomain, value, () => { RaisePropertyChanged(() => SaveButtonDisabled); });
        }

        private bool _allowAccessWithAssessmentChecked = false;
        public bool AllowAccessWithAssessmentChecked
        {
            get => _allowAccessWithAssessmentChecked;
            set => SetProperty(ref _allowAccessWithAssessmentChecked, value, () => { RaisePropertyChanged(() => SaveButtonDisabled); });
        }

        private bool _rejectDirectAccessChecked = false;
        public bool RejectDirectAccessChecked
        {
            get => _rejectDirectAccessChecked;
            set => SetProperty(ref _rejectDirectAccessChecked, value, () => { RaisePropertyChanged(() => SaveButtonDisabled); });
        }

        public bool SaveButtonDisabled
        {
            // True only when direct access with domain is selected and the domain is null, empty
            // or whitespace. For example, the flag set with a domain of "  " gives true. The other
            // flags never affect this value.
            get => AllowDirectAccessWithDomainChecked && SchoolDomain.IsNullOrWhiteSpace();
        }

        private readonly ICustomerSettingsAppService _customerSettingsAppService;

        public AdminListViewModel(ICustomerSettingsAppService customerSettingsAppService)
        {
            _customerSettingsAppService = customerSettingsAppService;
        }

        private bool _allowCreateGroupChecked = false;
        public bool AllowCreateGroupChecked
        {
            get => _allowCreateGroupChecked;
            set => SetProperty(ref _allowCreateGroupChecked, value);
        }

        private bool _allowCreateGroupWithAssessmentChecked = false;
        public bool AllowCreateGroupWithAssessmentChecked
        {
            get => _allowCreateGroupWithAssessmentChecked;
            set => SetProperty(ref _allowCreateGroupWithAssessmentChecked, value);
        }

        private bool _rejectCreateGroupChecked = false;
        public bool RejectCreateGroupChecked
        {
            get => _rejectCreateGroupChecked;
            set => SetProperty(ref _rejectCreateGroupChecked, value);
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The service result arrives in the callback, which sets one flag per group and then
            // copies the domain.
            return SetBusyAsync(() => WebRequestExecuter.Execute(() => _customerSettingsAppService.GetDirectAccessAndCreateGroupSetting(), result =>
            {
                // Enum values not listed here set no flag. This method only ever sets flags to
                // true and never clears them, so a fresh instance starts with all flags false.
                switch (result.CreateGroup.CreateGroupSetting)
                {
                    case OnboardingCreateGroupEnum.Reject:
                        RejectCreateGroupChecked = true;
                        break;
                    case OnboardingCreateGroupEnum.Allowed:
                        AllowCreateGroupChecked = true;
                        break;
                    case OnboardingCreateGroupEnum.Assessment:
                        AllowCreateGroupWithAssessmentChecked = true;
                        break;
                }

                switch (result.DirectAccess.DirectAccessSetting)
                {
                    case OnboardingDirectAccessEnum.Reject:
                        RejectDirectAccessChecked = true;
                        break;
                    case OnboardingDirectAccessEnum.Allowed:
                        AllowDirectAccessWithDomainChecked = true;
                        break;
                    case OnboardingDirectAccessEnum.Assessment:
                        AllowAccessWithAssessmentChecked = true;
                        break;
                    
                }

                // The domain is copied whichever direct-access option was loaded, so it is shown
                // even when domain access is not selected.
                SchoolDomain = result.DirectAccess.SchoolDomain;
                return Task.CompletedTask;
            }));
        }

        /// <summary>
        /// The command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand SaveSettingsCommand => _saveSettingsCommand ?? (_saveSettingsCommand = new AsyncHttpRequestCommand(SaveSettings));

        private Task SaveSettings()
        {
            return SetBusyAsync(() =>
            {
                // The domain is validated only when domain access is selected. On failure Validate
                // has already shown a warning, and nothing is sent to the service.
                if (AllowDirectAccessWithDomainChecked && !Validate(SchoolDomain))
                    return Task.CompletedTask;

                // Allowed takes priority over Assessment, and anything else falls back to Reject,
                // so RejectCreateGroupChecked is never read. For example, all three flags false
                // gives Reject.
                var createGroupSetting = AllowCreateGroupChecked ? OnboardingCreateGroupEnum.Allowed :
                                            AllowCreateGroupWithAssessmentChecked ? OnboardingCreateGroupEnum.Assessment : OnboardingCreateGroupEnum.Reject;
                var allowCreateGroupSettingPairs = new OnboardingCreateGroupInputDto
                {
                    CreateGroupSetting = createGroupSetting
                };
                // Allowed is checked first, then Reject, and anything else becomes Assessment, so
                // AllowAccessWithAssessmentChecked is never read. All three false yields
                // Assessment.
                var directAccess = AllowDirectAccessWithDomainChecked ? OnboardingDirectAccessEnum.Allowed :
                                        RejectDirectAccessChecked ? OnboardingDirectAccessEnum.Reject : OnboardingDirectAccessEnum.Assessment;
                var directAccessSettingsPair = new OnboardingDirectAccessInputDto
                {
                    DirectAccessSetting = directAccess,
                    SchoolDomain = SchoolDomain
                };
                var input = new CreateGroupAndDirectAccessDto
                {
                    CreateGroup = allowCreateGroupSettingPairs,
                    DirectAccess = directAccessSettingsPair
                };
                // The second argument runs only after a successful save and shows a localized
                // toast. The trailing null, null and true are passed positionally to the executor.
                return WebRequestExecuter.Execute(() => _customerSettingsAppService.SaveDirectAccessAndCreateGroupSetting(input), 
                    () =>
                    {
                        UserDialogs.Instance.Toast(L.Localize("SavedSuccessfully"));
                        return Task.CompletedTask;
                    },
                    null,
                    null,
                    true
                    );
            });
        }

        /// <summary>
        /// Runs data-annotation validation on the given object. When validation fails, it shows the
        /// consolidated message as a warning using the remote translation source and returns false;
        /// otherwise it returns true without showing anything.
        /// </summary>
        private static bool Validate(object input)
        {
            var validationResults = DataAnnotationsValidator.Validate(input);

            if (validationResults.IsValid) return true;

            UserDialogHelper.Warn(validationResults.ConsolidatedMessage, LocalizationSource.RemoteTranslation);

            return false;
        }
    }
}
