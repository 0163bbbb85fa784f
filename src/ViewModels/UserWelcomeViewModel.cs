/*
 * Drives the welcome screen. On initialization it asks the onboarding service whether the user may
 * create a group, then builds a localized greeting containing the tenant name, with both steps
 * inside one busy scope. The two commands then switch the detail page to the group-creation view
 * or to the timeline. CanCreateGroup stays false until the service reply sets it.
 */
using System.Windows.Input;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Onboarding;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.MyGroups;
using Ralvavik.Belnetix.Views.Timeline;
using Xamarin.Forms;
using Ralvavik.Belnetix.ApiClient;

namespace Ralvavik.Belnetix.ViewModels
{
    public class UserWelcomeViewModel : XamarinViewModel
    {
        private ICommand _goToCreateGroupCommand;
        public ICommand GoToCreateGroupCommand => _goToCreateGroupCommand ?? (_goToCreateGroupCommand = new AsyncHttpRequestCommand(GoToCreateGroup));

        private ICommand _goToTimelineViewCommand;
        public ICommand GoToTimelineViewCommand => _goToTimelineViewCommand ?? (_goToTimelineViewCommand = new AsyncHttpRequestCommand(GoToTimelineView));

        private bool _canCreateGroup = default;

        public bool CanCreateGroup
        {
            get => _canCreateGroup;
            set => SetProperty(ref _canCreateGroup, value);
        }

        private string _welcomeText;

        public string WelcomeText
        {
            get => _welcomeText;
            set => SetProperty(ref _welcomeText, value);
        }

        private readonly IOnboardingAppService _onboardingAppService;
        private readonly IApplicationContext _applicationContext;

        public UserWelcomeViewModel(IOnboardingAppService onboardingAppService, IApplicationContext applicationContext)
        {
            _onboardingAppService = onboardingAppService;
            _applicationContext = applicationContext;
        }

        public override Task InitializeAsync(object navigationData)
        {
            return SetBusyAsync(async () =>
            {
                // The flag is assigned only in the success callback passed to WebRequestExecuter,
                // so it keeps its previous value whenever that callback is not run.
                await WebRequestExecuter.Execute(() => _onboardingAppService.GetCanCreateGroup(),
                    canCreateNewGroup =>
                    {
                        CanCreateGroup = canCreateNewGroup;
                        return Task.CompletedTask;
                    });

                // This runs only after the request step has been awaited. LoginInfo.Tenant is read
                // directly, so it must already be set when this view initializes.
                var tenantName = _applicationContext.LoginInfo.Tenant.Name;
                WelcomeText = L.Localize("WelcomeStaffHeader", tenantName);
            });
        }

        public Task GoToCreateGroup()
        {
            // Both commands pass null navigation data, so the target views start without
            // parameters.
            return NavigationService.SetDetailPageAsync(typeof(CreateGroupView), null);
        }

        public Task GoToTimelineView()
        {
            return NavigationService.SetDetailPageAsync(typeof(TimelineView), null);
        }
    }
}
