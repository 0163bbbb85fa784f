/*
 * Drives the first-admin onboarding wizard, in which a new tenant's administrator picks a
 * direct-access policy and then a group-creation policy, saving each choice to the onboarding
 * service. Which screen shows is set by the boolean flags ShowWelcomeScreen,
 * ShowAccessForColleagues, ShowCreateGroup and ShowWhatToDoNextScreen, which the command handlers
 * flip after each successful save. Checkbox setters raise change notices for the computed
 * Next-button properties, so the view re-reads them whenever a choice changes. InitializeAsync
 * must run first to fill the welcome header, and the access step is meant to precede the group
 * step, which ends by closing the modal or showing the follow-up screen.
 */
using Abp.Extensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Onboarding;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.Views.MyGroups;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.Onboarding
{
    public class OnboardingFirstAdminViewModel : XamarinViewModel
    {
        private ICommand _saveDirectAccessSettingCommand;

        /// <summary>
        /// Each command is built on first access and cached in its field, so every binding gets the
        /// same instance; the server-bound actions use AsyncHttpRequestCommand, while the purely
        /// local screen switches use a plain Xamarin Command.
        /// </summary>
        public ICommand SaveDirectAccessSettingCommand =>
            _saveDirectAccessSettingCommand ?? (_saveDirectAccessSettingCommand =
                new AsyncHttpRequestCommand(SaveDirectAccessSetting));

        private ICommand _saveCreateGroupSettingCommand;

        public ICommand SaveCreateGroupSettingCommand =>
            _saveCreateGroupSettingCommand ?? (_saveCreateGroupSettingCommand =
                new AsyncHttpRequestCommand(SaveCreateGroupSetting));

        private ICommand _goToCreateGroupViewCommand;

        public ICommand GoToCreateGroupViewCommand =>
            _goToCreateGroupViewCommand ?? (_goToCreateGroupViewCommand =
                new AsyncHttpRequestCommand(GoToCreateGroupView));

        private ICommand _goToTimelineViewCommand;

        public ICommand GoToTimelineViewCommand =>
            _goToTimelineViewCommand ?? (_goToTimelineViewCommand =
                new AsyncHttpRequestCommand(GoToTimelineView));

        private ICommand _goBackCommand;

        public ICommand GoBackCommand =>
            _goBackCommand ?? (_goBackCommand =
                new Command(GoBack));

        private ICommand _goToSettingsCommand;

        public ICommand GoToSettingsCommand =>
            _goToSettingsCommand ?? (_goToSettingsCommand =
                new Command(GoToSettings));

        private readonly IOnboardingAppService _onboardingAppService;
        private readonly IApplicationContext _applicationContext;

        private string _welcomeText;
        public string WelcomeText
        {
            get => _welcomeText;
            set => SetProperty(ref _welcomeText, value);
        }

        /// <summary>
        /// Starts true so the wizard opens on the welcome screen; every other screen flag starts
        /// false.
        /// </summary>
        private bool _showWelcomeScreen = true;

        public bool ShowWelcomeScreen
        {
            get => _showWelcomeScreen;
            set => SetProperty(ref _showWelcomeScreen, value);
        }
        
        private bool _showAccessForColleagues;
        public bool ShowAccessForColleagues
        {
            get => _showAccessForColleagues;
            set => SetProperty(ref _showAccessForColleagues, value);
        }
        
        private bool _showCreateGroup;
        public bool ShowCreateGroup
        {
            get => _showCreateGroup;
            set => SetProperty(ref _showCreateGroup, value);
        }

        private bool _allowDirectAccessWithDomainChecked;
        public bool AllowDirectAccessWithDomainChecked
        {
            get => _allowDirectAccessWithDomainChecked;
            // The callback re-announces DirectAccessNextButtonEnabled, because that property is
            // computed and has no setter of its own to raise the notice.
            set => SetProperty(ref _allowDirectAccessWithDomainChecked, value, () => RaisePropertyChanged(() => DirectAccessNextButtonEnabled));
        }
        
        private string _schoolDomain;
        public string SchoolDomain
        {
            get => _schoolDomain;
            set => SetProperty(ref _schoolDomain, value, () => RaisePropertyChanged(() => DirectAccessNextButtonEnabled));
        }
        
        private bool _allowAccessWithAssessmentChecked;
        public bool AllowAccessWithAssessmentChecked
        {
            get => _allowAccessWithAssessmentChecked;
            set => SetProperty(ref _allowAccessWithAssessmentChecked, value, () => RaisePropertyChanged(() => DirectAccessNextButtonEnabled));
        }
        
        private bool _rejectDirectAccessChecked;
        public bool RejectDirectAccessChecked
        {
            get => _rejectDirectAccessChecked;
            set => SetProperty(ref _rejectDirectAccessChecked, value, () => RaisePropertyChanged(() => DirectAccessNextButtonEnabled));
        }

        /// <summary>
        /// Enabled when the domain option is checked with a non-blank domain, or when either other
        /// option is checked; for example, domain checked with SchoolDomain "   " and nothing else
        /// checked gives false.
        /// </summary>
        public bool DirectAccessNextButtonEnabled => (AllowDirectAccessWithDomainChecked && !SchoolDomain.IsNullOrWhiteSpace()) || AllowAccessWithAssessmentChecked || RejectDirectAccessChecked;

        private bool _allowCreateGroupChecked;
        public bool AllowCreateGroupChecked
        {
            get => _allowCreateGroupChecked;
            set => SetProperty(ref _allowCreateGroupChecked, value, () => RaisePropertyChanged(() => CreateGroupNextButtonEnabled));
        }
        
        private bool _allowCreateGroupWithAssessmentChecked;
        public bool AllowCreateGroupWithAssessmentChecked
        {
            get => _allowCreateGroupWithAssessmentChecked;
            set => SetProperty(ref _allowCreateGroupWithAssessmentChecked, value, () => RaisePropertyChanged(() => CreateGroupNextButtonEnabled));
        }
        
        private bool _rejectCreateGroupChecked;
        public bool RejectCreateGroupChecked
        {
            get => _rejectCreateGroupChecked;
            set => SetProperty(ref _rejectCreateGroupChecked, value, () => RaisePropertyChanged(() => CreateGroupNextButtonEnabled));
        }
        
        /// <summary>
        /// Enabled as soon as any one of the three group-creation options is checked; unlike the
        /// access step, no extra field is required.
        /// </summary>
        public bool CreateGroupNextButtonEnabled => AllowCreateGroupChecked || AllowCreateGroupWithAssessmentChecked || RejectCreateGroupChecked;

        private bool _canCreateGroup;
        public bool CanCreateGroup
        {
            get => _canCreateGroup;
            set => SetProperty(ref _canCreateGroup, value);
        }

        private bool _showWhatToDoNextScreen;
        public bool ShowWhatToDoNextScreen
        {
            get => _showWhatToDoNextScreen;
            set => SetProperty(ref _showWhatToDoNextScreen, value);
        }

        public OnboardingFirstAdminViewModel(
            IOnboardingAppService onboardingAppService,
            IApplicationContext applicationContext)
        {
            _onboardingAppService = onboardingAppService;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Needs the login info to hold a tenant, whose name is formatted into the localized
        /// welcome header; no asynchronous work is done.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            var tenantName = _applicationContext.LoginInfo.Tenant.Name;
            WelcomeText = L.Localize("WelcomeNewTenantHeader", tenantName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Maps the checkboxes to a setting by priority: the domain option wins, then reject, and
        /// anything else falls back to OnlyWithAssessment. For example, with both domain and reject
        /// checked, the result is WithSchoolDomain.
        /// </summary>
        private Task SaveDirectAccessSetting()
        {
            var inputDto = new OnboardingDirectAccessInputDto
            {
                DirectAccessSetting = AllowDirectAccessWithDomainChecked ? OnboardingDirectAccessEnum.WithSchoolDomain : RejectDirectAccessChecked ? OnboardingDirectAccessEnum.WithoutSchoolDomain : OnboardingDirectAccessEnum.OnlyWithAssessment,
                SchoolDomain = SchoolDomain
            };

            // The domain is validated only when the domain option is chosen; on failure a warning
            // is shown and no request is sent, leaving the screen unchanged.
            if (AllowDirectAccessWithDomainChecked && !Validate(SchoolDomain))
            {
                return Task.CompletedTask;
            }
            
            // SetBusyAsync wraps the request so the view shows a busy state while it runs; the
            // screen flags change only in the success callback.
            return SetBusyAsync(() =>
                WebRequestExecuter.Execute(
                    () => _onboardingAppService.SaveDirectAccessSetting(inputDto),
                    () =>
                    {
                        UserDialogs.Instance.Toast(L.Localize("SavedSuccessfully"));
                        ShowAccessForColleagues = false;
                        ShowWelcomeScreen = false;
                        // Moves the wizard forward to the group-creation step.
                        ShowCreateGroup = true;
                        return Task.CompletedTask;
                    })
            );
        }

        /// <summary>
        /// Maps the checkboxes by priority: FreePeerGroups, then OnlyWithAssessment, with
        /// AdminGroupsOnly as the fallback when neither is checked.
        /// </summary>
        private Task SaveCreateGroupSetting()
        {
            var inputDto = new OnboardingCreateGroupInputDto
            {
                CreateGroupSetting = AllowCreateGroupChecked ? OnboardingCreateGroupEnum.FreePeerGroups : AllowCreateGroupWithAssessmentChecked ? OnboardingCreateGroupEnum.OnlyWithAssessment : OnboardingCreateGroupEnum.AdminGroupsOnly,
            };
            return SetBusyAsync(() =>
                WebRequestExecuter.Execute(
                    () => _onboardingAppService.SaveCreateGroupSetting(inputDto),
                    async () =>
                    {
                        UserDialogs.Instance.Toast(L.Localize("SavedSuccessfully"));
                        // Members may create groups under every setting except AdminGroupsOnly.
                        // With that setting the wizard ends by closing the modal; otherwise it
                        // moves on to the what-to-do-next screen.
                        CanCreateGroup = inputDto.CreateGroupSetting != OnboardingCreateGroupEnum.AdminGroupsOnly;
                        if (!CanCreateGroup)
                        {
                            await ModalService.CloseModalAsync();
                        }
                        else
                        {
                            ShowCreateGroup = false;
                            ShowWhatToDoNextScreen = true;
                        }
                    },
                    null,
                    null,
                    true)
            );
        }

        /// <summary>
        /// The modal is closed before setting the detail page, so the group-creation view appears
        /// beneath the dismissed wizard.
        /// </summary>
        private async Task GoToCreateGroupView()
        {
            await ModalService.CloseModalAsync();
            await NavigationService.SetDetailPageAsync(typeof(CreateGroupView));
        }

        /// <summary>
        /// Ends the wizard by closing the modal only, which leaves whatever detail page was already
        /// shown.
        /// </summary>
        private async Task GoToTimelineView()
        {
            await ModalService.CloseModalAsync();
        }

        /// <summary>
        /// Returns from the group step to the access-settings screen; the earlier checkbox values
        /// are kept, so the admin can change them and save again.
        /// </summary>
        private void GoBack()
        {
            ShowCreateGroup = false;
            ShowAccessForColleagues = true;
            ShowWelcomeScreen = false;
        }

        /// <summary>
        /// Shows the access-settings screen, setting the same flags as GoBack.
        /// </summary>
        private void GoToSettings()
        {
            ShowCreateGroup = false;
            ShowAccessForColleagues = true;
            ShowWelcomeScreen = false;
        }

        /// <summary>
        /// Runs the data-annotations validator on the given object; on failure it shows the
        /// consolidated message as a warning and returns false.
        /// </summary>
        private static bool Validate(object input)
        {
            var validationResult = DataAnnotationsValidator.Validate(input);
            if (validationResult.IsValid)
            {
                return true;
            }

            UserDialogHelper.Warn(validationResult.ConsolidatedMessage, LocalizationSource.RemoteTranslation);
            return false;
        }
    }
}
