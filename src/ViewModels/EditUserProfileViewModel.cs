/*
 * Edits the signed-in user's profile. When the page appears, PageAppearingAsync loads the editable
 * fields from the profile service into the bound properties, builds a diagnostic UserInfo string
 * and then enables saving. UpdateUserProfileCommand copies those properties into a
 * CurrentUserProfileEditDto and checks it with data-annotation validation. Only if the check
 * passes is the DTO sent to the service, and success shows a toast and navigates back. Validation
 * failures are shown as a warning and never reach the service.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Authorization.Users.Profile;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.DataStorage;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Essentials;

namespace Ralvavik.Belnetix.ViewModels
{
    public class EditUserProfileViewModel : XamarinViewModel
    {
        #region Fields
        private ICommand _pageAppearingCommand;
        private ICommand _updateUserProfileCommand;

        private string _name;
        private string _lastNamePrefix;
        private string _surname;
        private string _username;
        private string _emailAddress;
        private string _phoneNumber;
        /// <summary>
        /// Starts false and is switched on only at the end of PageAppearingAsync, once the fields
        /// have been loaded.
        /// </summary>
        private bool _isSaveProfileEnabled;
        /// <summary>
        /// A dot-joined diagnostic line of app version, tenant id, user id and stored device id,
        /// built by SetUserInfo.
        /// </summary>
        private string _userInfo;

        private readonly IProfileAppService _profileAppService;
        private readonly IDataStorageManager _dataStorageManager;
        private readonly IApplicationContext _applicationContext;
        #endregion

        #region Access / Mutator methods
        public ICommand PageAppearingCommand
        {
            get => _pageAppearingCommand ??= new AsyncHttpRequestCommand(PageAppearingAsync);
        }

        public ICommand UpdateUserProfileCommand
        {
            get => _updateUserProfileCommand ??= new AsyncCommandWithErrorTracking(UpdateUserProfile);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string LastNamePrefix
        {
            get => _lastNamePrefix;
            set => SetProperty(ref _lastNamePrefix, value);
        }

        public string Surname
        {
            get => _surname;
            set => SetProperty(ref _surname, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value);
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetProperty(ref _phoneNumber, value);
        }

        public bool IsSaveProfileEnabled
        {
            get => _isSaveProfileEnabled;
            set => SetProperty(ref _isSaveProfileEnabled, value);
        }

        public string UserInfo
        {
            get => _userInfo;
            set => SetProperty(ref _userInfo, value);
        }
        #endregion

        #region Constructor
        public EditUserProfileViewModel(IProfileAppService profileAppService,
                                        IApplicationContext applicationContext,
                                        IDataStorageManager dataStorageManager)
        {
            _profileAppService = profileAppService;
            _applicationContext = applicationContext;
            _dataStorageManager = dataStorageManager;
        }

        public async Task PageAppearingAsync()
        {
            // The order matters: the fields are filled before saving is enabled, so a save cannot
            // send the empty starting values.
            await FetchDataAsync();
            SetUserInfo();
            IsSaveProfileEnabled = true;
        }
        #endregion

        #region Methods
        public Task FetchDataAsync()
        {
            // Each field of the fetched profile is copied into its bound property, and SetProperty
            // raises that property's change notification.
            return SetBusyAsync(() => WebRequestExecuter.Execute(async () => await _profileAppService.GetCurrentUserProfileForEdit(),
                result =>
                {
                    Name = result.Name;
                    LastNamePrefix = result.LastNamePrefix;
                    Surname = result.Surname;
                    Username = result.UserName;
                    EmailAddress = result.EmailAddress;
                    PhoneNumber = result.PhoneNumber;

                    return Task.CompletedTask;
                }
            ));
        }

        private static bool Validate(object input)
        {
            // DataAnnotationsValidator checks the attribute rules declared on the input object.
            // ConsolidatedMessage gathers every failure into one text, so the user sees a single
            // warning dialog.
            var result = DataAnnotationsValidator.Validate(input);

            if (!result.IsValid)
            {
                UserDialogHelper.Warn(result.ConsolidatedMessage, LocalizationSource.RemoteTranslation);
                return false;
            }

            return true;
        }

        private Task UpdateUserProfile()
        {
            // Built from the current bound values, so what the user typed is exactly what gets
            // validated and sent.
            var currentProfile = new CurrentUserProfileEditDto
            {
                EmailAddress = EmailAddress,
                Name = Name,
                PhoneNumber = PhoneNumber,
                Surname = Surname,
                UserName = Username,
                LastNamePrefix = LastNamePrefix
            };

            // An invalid profile returns a completed task without calling the service, which
            // leaves the page open for corrections.
            if (!Validate(currentProfile))
            {
                return Task.CompletedTask;
            }

            // The update runs under SetBusyAsync, and UserProfileChangedAsync is handed in as the
            // follow-up for a successful update.
            return SetBusyAsync(() => WebRequestExecuter.Execute(async () => await _profileAppService.UpdateCurrentUserProfile(currentProfile),
               UserProfileChangedAsync,
               null,
               null,
               true));
        }

        private Task UserProfileChangedAsync()
        {
            // The toast is not awaited, so navigation back starts right away while the message is
            // still on screen.
            UserDialogs.Instance.Toast(L.Localize("SavedSuccessfully"));
            return NavigationService.GoBackAsync();
        }

        private void SetUserInfo()
        {
            // Example: version "2.1", tenant 5, user 42 and device id 7 give "2.1.5.42.7". The
            // device id is read from local storage under the "DeviceId" key as a nullable long.
            UserInfo = $"{VersionTracking.CurrentVersion}.{_applicationContext.LoginInfo.Tenant.Id}.{_applicationContext.LoginInfo.User.Id}.{_dataStorageManager.Retrieve<long?>("DeviceId")}";
        }
        #endregion
    }
}
