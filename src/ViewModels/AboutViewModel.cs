/*
 * Backs the about screen with two bound strings: the installed app version, read at once from
 * Xamarin.Essentials version tracking, and the edition name, fetched from the profile service
 * through WebRequestExecuter. InitializeAsync sets the version first and returns the task of the
 * fetch, so awaiting initialization waits for the edition. OpenUrlCommand opens a string URL in
 * the system browser.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Authorization.Users.Profile;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.ViewModels
{
    public class AboutViewModel : XamarinViewModel
    {
        private ICommand _openUrlCommand;
        /// <summary>
        /// Built on first read and then reused from the field, so bindings share a single command
        /// instance.
        /// </summary>
        public ICommand OpenUrlCommand => _openUrlCommand ?? (_openUrlCommand = new AsyncCommandWithErrorTracking<string>(OpenUrl));

        private string _edition;
        public string Edition
        {
            get => _edition;
            set => SetProperty(ref _edition, value);
        }

        private string _appVersion;
        public string AppVersion
        {
            get => _appVersion;
            set => SetProperty(ref _appVersion, value);
        }

        private readonly IProfileAppService _profileAppService;

        public AboutViewModel(IProfileAppService profileAppService)
        {
            _profileAppService = profileAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            SetAppVersion();
            return GetEditionName();
        }

        private Task OpenUrl(string url)
        {
            // Uri's constructor throws for a null or relative string before any browser is asked
            // to open it.
            return Browser.OpenAsync(new System.Uri(url));
        }

        private Task GetEditionName()
        {
            return WebRequestExecuter.Execute(() => _profileAppService.GetEditionName(),
                result =>
                {
                    Edition = result;
                    return Task.CompletedTask;
                });
        }

        private void SetAppVersion()
        {
            AppVersion = VersionTracking.CurrentVersion;
        }
    }
}
