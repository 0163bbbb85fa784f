using System;
using System.Threading.Tasks;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Core;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Services.Modal;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Services.Storage;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Onboarding;
using Xamarin.Forms;

namespace Ralvavik.Belnetix
{
    /// <summary>
    /// The Forms application the phone's project creates. On start it takes up the stored session
    /// and shows the main page, or the login page when there is none.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The screen's width in device-independent units; the phone's project sets it.</summary>
        public static double ScreenWidth { get; set; }

        public App()
        {
            InitializeComponent();
            ApplicationBootstrapper.InitializeIfNeeds<BelnetixMobileModule>();
        }

        protected override async void OnStart()
        {
            await StartAsync();
        }

        public async Task StartAsync()
        {
            var dataStorageService = DependencyResolver.Resolve<IDataStorageService>();
            DependencyResolver.Resolve<IAccessTokenManager>().AuthenticateResult = dataStorageService.RetrieveAuthenticateResult();
            var loginInfo = dataStorageService.RetrieveLoginInfo();
            if (loginInfo != null)
            {
                DependencyResolver.Resolve<IApplicationContext>().Load(loginInfo);
            }

            await WebRequestExecuter.Execute(UserConfigurationManager.GetAsync);
            await DependencyResolver.Resolve<INavigationService>().InitializeAsync();
        }

        /// <summary>
        /// A link the phone hands over (reset password, confirm email, invitation) opens its page,
        /// which reads the link's "c" code itself; a failure goes to crash tracking.
        /// </summary>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            var path = uri.AbsolutePath.ToLowerInvariant();
            var modalService = DependencyResolver.Resolve<IModalService>();
            if (path.EndsWith("/reset-password"))
            {
                modalService.ShowModalAsync<ResetPasswordModalView>(uri).SafeFireAndForgetWithErrorTracking();
            }
            else if (path.EndsWith("/confirm-email"))
            {
                modalService.ShowModalAsync<ConfirmEmailView>(uri).SafeFireAndForgetWithErrorTracking();
            }
            else if (path.EndsWith("/register"))
            {
                DependencyResolver.Resolve<INavigationService>().SetMainPage<OnboardingRegisterView>(uri).SafeFireAndForgetWithErrorTracking();
            }
        }
    }
}
