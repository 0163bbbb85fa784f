/*
 * Drives the app's side menu. It shows the signed-in user's name and photo, the main and sub menu
 * items filtered by granted permissions, and the accounts stored on the device. InitializeAsync
 * fills these from the application context when a login exists, and PageAdded registers messaging
 * handlers that rebuild the menus, log out, or update the badge on the group menu item;
 * PageRemoved removes those handlers. Choosing a menu item with a view type sets the detail page,
 * and choosing another stored account copies its tokens and login info into storage and the
 * context, reloads configuration and resets the main page. A profile photo goes from camera or
 * gallery through a crop view on Android only, then a JPEG resize and an upload, and the resulting
 * URL is written to both storage and the context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.IO.Extensions;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using MvvmHelpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Authorization.Users.Profile;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.DataStorage;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.NavigationMenu;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;
using Ralvavik.Belnetix.Services;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Services.Pages;
using Ralvavik.Belnetix.Services.Permission;
using Ralvavik.Belnetix.Services.Storage;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ralvavik.Belnetix.Handlers;
using Ralvavik.Belnetix.SchoolSettings;

namespace Ralvavik.Belnetix.ViewModels
{
    /// <summary>
    /// View model behind the main menu. Each command is created on the first read of its property
    /// and then cached, so bindings always get the same instance.
    /// </summary>
    public class MainViewModel : XamarinViewModel
    {
        private ICommand _changeProfilePhotoCommand;
        /// <summary>
        /// The command only opens the action sheet. The async work of the chosen option is started
        /// with SafeFireAndForgetWithErrorTracking and is not awaited here.
        /// </summary>
        public ICommand ChangeProfilePhotoCommand => _changeProfilePhotoCommand ?? (_changeProfilePhotoCommand = new Command(ChangeProfilePhoto));

        private ICommand _addAccountCommand;
        public ICommand AddAccountCommand => _addAccountCommand ?? (_addAccountCommand = new AsyncHttpRequestCommand(AddAccount));

        private ICommand _cancelCommand;
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(HandleCancelCommand));

        private ICommand _menuItemSelectedCommand;
        /// <summary>
        /// The parameter is the tapped NavigationMenuItem. MenuItemClicked ignores a null item.
        /// </summary>
        public ICommand MenuItemSelectedCommand => _menuItemSelectedCommand ?? (_menuItemSelectedCommand = new AsyncCommandWithErrorTracking<NavigationMenuItem>(MenuItemClicked));

        private ICommand _accountItemSelectedCommand;
        public ICommand AccountItemSelectedCommand => _accountItemSelectedCommand ?? (_accountItemSelectedCommand = new AsyncCommandWithErrorTracking<NavigationAccountItem>(AccountItemClicked));

        private ICommand _forgetAccountCommand;
        /// <summary>
        /// ForgetAccount removes nothing until the user confirms the dialog.
        /// </summary>
        public ICommand ForgetAccountCommand => _forgetAccountCommand ?? (_forgetAccountCommand = new AsyncCommandWithErrorTracking<NavigationAccountItem>(ForgetAccount));

        private ICommand _pageAppearingCommand;
        /// <summary>
        /// Does something only when BuildAccountMenuItems has found a stored account without login
        /// info and set _oldAccountDetected.
        /// </summary>
        public ICommand PageAppearingCommand => _pageAppearingCommand ??
                                                (_pageAppearingCommand = new AsyncHttpRequestCommand(PageAppearingAsync));

        private string _userNameAndSurname;
        public string UserNameAndSurname
        {
            get => _userNameAndSurname;
            set => SetProperty(ref _userNameAndSurname, value);
        }

        /// <summary>
        /// Whenever the picture URL changes, a new DataUrlImageSource is assigned instead of
        /// changing the existing one.
        /// </summary>
        private DataUrlImageSource _photo;
        public DataUrlImageSource Photo
        {
            get => _photo;
            set => SetProperty(ref _photo, value);
        }

        /// <summary>
        /// Set to true after the menus are built, and after cancel, navigation or account actions.
        /// It is flipped by menu items that have no view type.
        /// </summary>
        private bool _showMainMenu;
        public bool ShowMainMenu
        {
            get => _showMainMenu;
            set => SetProperty(ref _showMainMenu, value);
        }

        private ObservableRangeCollection<NavigationMenuItem> _mainMenuItems;
        public ObservableRangeCollection<NavigationMenuItem> MainMenuItems
        {
            get => _mainMenuItems;
            set => SetProperty(ref _mainMenuItems, value);
        }
        
        /// <summary>
        /// Starts as an empty collection so the badge message handlers, which search it, do not
        /// meet null before BuildMenuItems runs.
        /// </summary>
        private ObservableRangeCollection<NavigationMenuItem> _subMenuItems = new ObservableRangeCollection<NavigationMenuItem>();
        public ObservableRangeCollection<NavigationMenuItem> SubMenuItems
        {
            get => _subMenuItems;
            set => SetProperty(ref _subMenuItems, value);
        }
        
        /// <summary>
        /// BuildAccountMenuItems replaces the whole collection instead of clearing it.
        /// </summary>
        private ObservableRangeCollection<NavigationAccountItem> _accountsMenuItems = new ObservableRangeCollection<NavigationAccountItem>();
        public ObservableRangeCollection<NavigationAccountItem> AccountsMenuItems
        {
            get => _accountsMenuItems;
            set => SetProperty(ref _accountsMenuItems, value);
        }

        /// <summary>
        /// Backing field for ShowMasterPage, whose setter has side effects on ShowMainMenu and on
        /// iOS page opacity.
        /// </summary>
        private bool _showMasterPage;
        private readonly IProfileAppService _profileAppService;
        /// <summary>
        /// Concrete proxy used only to upload the picture stream. The picture record and URL go
        /// through _profileAppService.
        /// </summary>
        private readonly ProxyProfileControllerService _profileControllerService;
        private readonly IApplicationContext _applicationContext;
        private readonly IAccountService _accountService;
        private readonly IAccessTokenManager _accessTokenManager;
        private readonly IPermissionService _permissionService;
        private readonly IDataStorageService _dataStorageService;
        private readonly IOAuthService _oAuthService;
        private readonly ICustomerSettingsAppService _customerSettingsAppService;
        private readonly IMenuProvider _menuProvider;
        private readonly IMyGroupsListAppService _myGroupsListAppService;

        public MainViewModel(IProfileAppService profileAppService, ProxyProfileControllerService profileControllerService,
            IApplicationContext applicationContext, IAccountService accountService, IAccessTokenManager accessTokenManager,
            IPermissionService permissionService, IDataStorageService dataStorageService, IOAuthService oAuthService,
            ICustomerSettingsAppService customerSettingsAppService, IMenuProvider menuProvider,
            IMyGroupsListAppService myGroupsListAppService)
        {
            _profileAppService = profileAppService;
            _profileControllerService = profileControllerService;
            _applicationContext = applicationContext;
            _accountService = accountService;
            _accessTokenManager = accessTokenManager;
            _permissionService = permissionService;
            _dataStorageService = dataStorageService;
            _oAuthService = oAuthService;
            _customerSettingsAppService = customerSettingsAppService;
            _menuProvider = menuProvider;
            _myGroupsListAppService = myGroupsListAppService;
        }

        /// <summary>
        /// Copy of the bytes from the last successful upload, written by CloneProfilePicture.
        /// </summary>
        byte[] _profilePictureBytes;
        /// <summary>
        /// PageAdded runs before the login check, so the messaging handlers are registered even
        /// when LoginInfo is null and the menus stay unbuilt. All work is synchronous and a
        /// completed task is returned.
        /// </summary>
        public override Task InitializeAsync(object loadItems)
        {
            PageAdded();
            if (_applicationContext.LoginInfo == null)
            {
                return Task.CompletedTask;
            }

            UserNameAndSurname = _applicationContext.LoginInfo.User.FullName;
            // The picture URL is passed through LocalhostHelper.ChangeLocalHost before it is
            // wrapped, the same as on every path here that takes a URL from stored or server data.
            Photo = new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(_applicationContext.LoginInfo.User.ProfilePictureUrl));

            // Account items are built after the menus. BuildAccountMenuItems may set
            // _oldAccountDetected, which PageAppearingAsync acts on later.
            BuildMenuItems();
            BuildAccountMenuItems();
            ShowMainMenu = true;

            return Task.CompletedTask;
        }

        public override void PageAdded()
        {
            base.PageAdded();
            NavigationService.ViewModels.Add(this);

            // These keys are plain strings. They must match the publisher's key exactly, and also
            // the Unsubscribe calls in PageRemoved.
            MessagingCenter.Instance.SubscribeSafe<AccountService>(this, "GoToLogoutView", async (sender) =>
            {
                await _accountService.LogoutAsync();
            });

            // Repeats the fill steps of InitializeAsync, reading LoginInfo from the context when
            // the message arrives, so the header and menus show whichever account is loaded at
            // that moment.
            MessagingCenter.Instance.SubscribeSafe<AccountService>(this, "MenuItemsChanged", (sender) =>
            {
                UserNameAndSurname = _applicationContext.LoginInfo.User.FullName;
                Photo = new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(_applicationContext.LoginInfo.User.ProfilePictureUrl));

                BuildMenuItems();
                BuildAccountMenuItems();
                ShowMainMenu = true;
                
                return Task.CompletedTask;
            });
            
            // Acts only for a group admin or teacher with a positive count, and only if a group
            // item exists. For example, IsGroupAdminOrTeacher true with BadgeCount 3 shows the
            // badge and sets BadgeCount to 3, while BadgeCount 0 changes nothing and never hides
            // an existing badge.
            MessagingCenter.Instance.SubscribeSafe<InitialViewModel, MyGroupBadgeCountDto>(this, MessagingCenterKeys.GroupBadgeCountMetaDataReceived, (sender, dto) =>
            {
                if (dto.IsGroupAdminOrTeacher && dto.BadgeCount > 0)
                {
                    var groupMenuItem = SubMenuItems.FirstOrDefault(m => m.IsGroupMenuItem);
                    if (groupMenuItem != null)
                    {
                        groupMenuItem.ShowBadgeCount = true;
                        BadgeCount = dto.BadgeCount;
                    }
                }
            });

            // Without a group item in SubMenuItems the message is ignored. A zero count only hides
            // the badge and leaves BadgeCount at its last value.
            MessagingCenter.Instance.SubscribeSafe<NotificationHandlers, int>(this, MessagingCenterKeys.GroupBadgeCountUpdated, (sender, badgeCount) =>
            {
                if (!SubMenuItems.Any(m => m.IsGroupMenuItem))
                {
                    return;
                }

                if (badgeCount == 0)
                {
                    var groupMenuItem = SubMenuItems.First(m => m.IsGroupMenuItem);
                    groupMenuItem.ShowBadgeCount = false;
                }
                else
                {
                    var groupMenuItem = SubMenuItems.First(m => m.IsGroupMenuItem);

                    // Writes ShowBadgeCount only when it is off, so an item that already shows the
                    // badge is not set again.
                    if (!groupMenuItem.ShowBadgeCount)
                    {
                        groupMenuItem.ShowBadgeCount = true;
                    }

                    // BadgeCount is one value on the view model, not a value stored on the menu
                    // item.
                    BadgeCount = badgeCount;
                }
            });
        }

        private bool _oldAccountDetected;
        /// <summary>
        /// The loading indicator is hidden first so the alert is not covered. Stored accounts are
        /// removed only after the user dismisses the alert.
        /// </summary>
        private async Task PageAppearingAsync()
        {
            if (_oldAccountDetected)
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(L.Localize("OldAccountMessage"));
                await _accountService.RemoveAccountsFromPhone();
            }
        }

        /// <summary>
        /// Each Unsubscribe must use the same sender type, argument type and key as in PageAdded;
        /// any mismatch leaves that handler registered.
        /// </summary>
        public override void PageRemoved()
        {
            MessagingCenter.Instance.Unsubscribe<AccountService>(this, "GoToLogoutView");
            MessagingCenter.Instance.Unsubscribe<AccountService>(this, "MenuItemsChanged");
            MessagingCenter.Instance.Unsubscribe<InitialViewModel, MyGroupBadgeCountDto>(this, MessagingCenterKeys.GroupBadgeCountMetaDataReceived);
            MessagingCenter.Instance.Unsubscribe<NotificationHandlers, int>(this, MessagingCenterKeys.GroupBadgeCountUpdated);
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is the same.
        /// </summary>
        private int _badgeCount = 0;
        public int BadgeCount
        {
            get => _badgeCount;
            set
            {
                _badgeCount = value;
                RaisePropertyChanged(() => BadgeCount);
            }
        }

        /// <summary>
        /// Both the camera and gallery options pass their result to CropImageIfNeedsAsync. The
        /// delete option is added only while the user has a non-default picture, and Cancel has no
        /// action.
        /// </summary>
        private void ChangeProfilePhoto()
        {
            var availableOptions = new List<ActionSheetOption>
            {
                new ActionSheetOption(L.Localize("TakePhoto"), () => TakeProfilePhotoAsync(CropImageIfNeedsAsync).SafeFireAndForgetWithErrorTracking()),
                new ActionSheetOption(L.Localize("PickFromGallery"), () => PickProfilePictureAsync(CropImageIfNeedsAsync).SafeFireAndForgetWithErrorTracking())
            };
            if (!_applicationContext.LoginInfo.User.IsDefaultProfilePicture)
            {
                availableOptions.Add(new ActionSheetOption(L.Localize("DeleteProfilePicture"), () => DeleteProfilePicture().SafeFireAndForgetWithErrorTracking()));
            }

            UserDialogs.Instance.ActionSheet(new ActionSheetConfig
            {
                Title = L.Localize("ChangeProfilePicture"),
                Options = availableOptions,
                Cancel = new ActionSheetOption(L.Localize("Cancel"), null)
            });
        }

        private async Task DeleteProfilePicture()
        {
            // A 40 by 40 default picture is requested only after the user confirms. The update of
            // storage and the context happens in the success callback of
            // WebRequestExecuter.Execute.
            bool confirm = await UserDialogs.Instance.ConfirmAsync(L.Localize("ConfirmProfilePictureDelete"), L.Localize("DeleteProfilePicture"));
            if (confirm)
            {
                await SetBusyAsync(async () =>
                {
                    await WebRequestExecuter.Execute(
                        async () => await _profileAppService.DeleteAndGetDefaultProfilePicture(new GetProfilePictureUrlInputDto
                        {
                            MaxHeight = 40,
                            MaxWidth = 40
                        }),
                        async (result) =>
                        {
                            // Storage is updated before the context, and IsDefaultProfilePicture
                            // becomes true so the next action sheet leaves out the delete option.
                            var profilePictureUrl = LocalhostHelper.ChangeLocalHost(result.ProfilePicture);
                            var dataStorageUser = _dataStorageService.GetCurrentDataStorageUser();
                            dataStorageUser.LoginInfo.User.ProfilePictureUrl = profilePictureUrl;
                            await _dataStorageService.UpdateUserInformation(dataStorageUser);

                            _applicationContext.LoginInfo.User.ProfilePictureUrl = profilePictureUrl;
                            _applicationContext.LoginInfo.User.IsDefaultProfilePicture = true;
                            Photo = new DataUrlImageSource(_applicationContext.LoginInfo.User.ProfilePictureUrl);
                        });
                });
            }
        }

        private async Task CropImageIfNeedsAsync(MediaFile photo)
        {
            // A null photo means nothing was taken or picked.
            if (photo == null)
            {
                return;
            }

            // Only Android shows the crop modal, with OnCropCompleted as its callback. Other
            // platforms read the whole file and pass it on uncropped, together with its file name.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                var cropModalView = new Ralvavik.Belnetix.Controls.CropView(photo.Path, OnCropCompleted, L.Localize("Ok"), L.Localize("Rotate"),
                    L.Localize("Cancel"));
                await ModalService.ShowModalAsync(cropModalView);
            }
            else
            {
                var bytearray = File.ReadAllBytes(photo.Path);
                await OnCropCompleted(bytearray, Path.GetFileName(photo.Path));
            }
        }

        /// <summary>
        /// Null bytes mean there is nothing to upload. The image is resized before upload, then the
        /// stored user and the context get the same URL; a failed upload changes neither.
        /// IsDefaultProfilePicture becomes false, which re-enables the delete option.
        /// </summary>
        private async Task OnCropCompleted(byte[] croppedImageBytes, string fileName)
        {
            if (croppedImageBytes == null)
            {
                return;
            }

            // The using declaration disposes the resized stream when the method ends, after its
            // bytes have been read for the upload.
            using var resizedImage = await ResizeImageAsync(croppedImageBytes);
            var profilePictureUrl = LocalhostHelper.ChangeLocalHost(await SaveProfilePhoto(resizedImage.GetAllBytes(), fileName));
            if (profilePictureUrl == null)
            {
                return;
            }

            var dataStorageUser = _dataStorageService.GetCurrentDataStorageUser();
            dataStorageUser.LoginInfo.User.ProfilePictureUrl = profilePictureUrl;
            await _dataStorageService.UpdateUserInformation(dataStorageUser);

            _applicationContext.LoginInfo.User.ProfilePictureUrl = profilePictureUrl;
            _applicationContext.LoginInfo.User.IsDefaultProfilePicture = false;
            Photo = new DataUrlImageSource(_applicationContext.LoginInfo.User.ProfilePictureUrl);
        }

        /// <summary>
        /// FFImageLoading's LoadStream takes a stream factory, so the bytes are wrapped in a
        /// MemoryStream and returned through an already completed TaskCompletionSource. The image
        /// is down-sampled to the width and height limits (256 by 256 by default) and encoded as
        /// JPEG at quality 80. The caller owns the returned stream.
        /// </summary>
        private async Task<Stream> ResizeImageAsync(byte[] imageBytes, int width = 256, int height = 256)
        {
            var resizeResult = ImageService.Instance.LoadStream(token =>
            {
                var tcs = new System.Threading.Tasks.TaskCompletionSource<Stream>();
                tcs.TrySetResult(new MemoryStream(imageBytes));
                return tcs.Task;
            }).DownSample(width, height);
            return await resizeResult.AsJPGStreamAsync(80);
        }

        private async Task PickProfilePictureAsync(Func<MediaFile, Task> picturePicked)
        {
            // Returns without any message if the device cannot pick photos or if the permission is
            // refused.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return;
            }

            // iOS asks for the Photos permission, and every other platform asks for StorageRead.
            var hasPermissions = Xamarin.Forms.Device.RuntimePlatform == "iOS"
                ? await _permissionService.GetDevicePermissions(PermissionEnum.Photos)
                : await _permissionService.GetDevicePermissions(PermissionEnum.StorageRead);
            if (!hasPermissions)
            {
                return;
            }

            // The callback can receive null when nothing is picked; CropImageIfNeedsAsync returns
            // early in that case. The photo is disposed after the callback finishes.
            using (var photo = await CrossMedia.Current.PickPhotoAsync())
            {
                await picturePicked(photo);
            }
        }

        private async Task TakeProfilePhotoAsync(Func<MediaFile, Task> photoTaken)
        {
            var cameraController = new CameraController();
            // Uses the rear camera and allows cropping. The photo is scaled to at most 700 pixels
            // on its longer side, saved at quality 80 and stored without metadata.
            var photo = await cameraController.TakePhoto(new StoreCameraMediaOptions
            {
                DefaultCamera = CameraDevice.Rear,
                PhotoSize = PhotoSize.MaxWidthHeight,
                AllowCropping = true,
                SaveMetaData = false,
                CompressionQuality = 80,
                MaxWidthHeight = 700
            });

            if (photo == null)
            {
                return;
            }

            // The finally block disposes the photo even if the callback throws.
            try
            {
                await photoTaken(photo);
            }
            finally
            {
                photo.Dispose();
            }
        }

        /// <summary>
        /// url is set only inside the success callback of WebRequestExecuter.Execute, so the method
        /// returns null whenever that callback does not run.
        /// </summary>
        private async Task<string> SaveProfilePhoto(byte[] photoAsBytes, string fileName)
        {
            string url = null;

            await SetBusyAsync(async () =>
            {
                await WebRequestExecuter.Execute(
                    () => UpdateProfilePhoto(photoAsBytes, fileName),
                    (result) =>
                    {
                        CloneProfilePicture(photoAsBytes);
                        url = result;
                        return Task.CompletedTask;
                    });
            });

            return url;
        }

        /// <summary>
        /// Copies the array so later changes to the caller's buffer do not change the stored bytes.
        /// </summary>
        private void CloneProfilePicture(byte[] photoAsBytes)
        {
            _profilePictureBytes = new byte[photoAsBytes.Length];
            photoAsBytes.CopyTo(_profilePictureBytes, 0);
        }

        private async Task<string> UpdateProfilePhoto(byte[] photoAsBytes, string fileName)
        {
            // The upload happens first. UpdateProfilePicture is called only when the upload result
            // has a file name. The 200 by 200 URL is fetched in every case, so without a file name
            // it returns whatever picture the server already had.
            using (var photoStream = new MemoryStream(photoAsBytes))
            {
                var upoadResult = await _profileControllerService.UploadProfilePicture(photoStream, fileName);
                if (upoadResult?.FileName != null)
                {
                    await _profileAppService.UpdateProfilePicture(new UpdateProfilePictureInput
                    {
                        FileName = upoadResult.FileName
                    });
                }
                var dto = await _profileAppService.GetProfilePictureUrl(new GetProfilePictureUrlInputDto
                {
                    MaxHeight = 200,
                    MaxWidth = 200
                });

                return dto.ProfilePicture;
            }
        }

        #region Settings & Menu Items

        /// <summary>
        /// Both lists come from the same granted permissions, with false for the sub menu and true
        /// for the main menu. At least one main item must be authorized, or First throws
        /// InvalidOperationException.
        /// </summary>
        public void BuildMenuItems()
        {
            var permissions = _applicationContext.Configuration.Auth.GrantedPermissions;
            SubMenuItems = _menuProvider.GetAuthorizedMenuItems(permissions, false);
            MainMenuItems = _menuProvider.GetAuthorizedMenuItems(permissions, true);

            // The first main item is marked selected before PropertyChanged is raised, so bindings
            // see the selection.
            MainMenuItems.First().IsSelected = true;

            RaisePropertyChanged(() => MainMenuItems);
        }

        public void BuildAccountMenuItems()
        {
            // A new collection replaces the old one, so items left from a previous build do not
            // remain.
            AccountsMenuItems = new ObservableRangeCollection<NavigationAccountItem>();
            foreach (var user in _dataStorageService.DataStorageUsers)
            {
                // The first stored user without LoginInfo stops the loop. The flag is set and the
                // method returns without raising PropertyChanged, and the items already built stay
                // in the collection.
                if (user.LoginInfo == null)
                {
                    _oldAccountDetected = true;
                    return;
                }

                // Index is the position in DataStorageUsers of the first user with the same Id.
                // For stored users A, B and C it is 0, 1 and 2. AccountItemClicked and
                // ForgetAccount use it to find the stored user again.
                var item = new NavigationAccountItem
                {
                    ProfilePicture = new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(user.LoginInfo.User.ProfilePictureUrl)),
                    TenantName = user.LoginInfo.Tenant.Name,
                    FullName = user.LoginInfo.User.FullName,
                    Index = _dataStorageService.DataStorageUsers.FindIndex(u => u.LoginInfo.User.Id == user.LoginInfo.User.Id),
                    IsCurrentAccount = _dataStorageService.CheckIfThisIsCurrentAccount(user),
                };

                AccountsMenuItems.Add(item);
            }

            RaisePropertyChanged(() => AccountsMenuItems);
        }

        public async Task MenuItemClicked(NavigationMenuItem selectedMenuItem)
        {
            if (selectedMenuItem == null)
            {
                return;
            }

            // An item with a view type clears the selection in both lists, marks itself, hides the
            // master page and sets the detail page. Any other item only flips ShowMainMenu.
            if (selectedMenuItem.ViewType != null)
            {
                MainMenuItems.ForEach(mi => mi.IsSelected = false);
                SubMenuItems.ForEach(mi => mi.IsSelected = false);
                selectedMenuItem.IsSelected = true;
                // Setting this to false also sets ShowMainMenu to true and, on iOS, restores the
                // detail page opacity.
                ShowMasterPage = false;
                await NavigationService.SetDetailPageAsync(selectedMenuItem.ViewType, selectedMenuItem.NavigationParameter);
                return;
            }

            ShowMainMenu = !ShowMainMenu;
        }

        /// <summary>
        /// Choosing the current account only sets ShowMainMenu to true. All work runs inside
        /// SetBusyAsync.
        /// </summary>
        public async Task AccountItemClicked(NavigationAccountItem account)
        {
            await SetBusyAsync(async () =>
            {
                if (account.IsCurrentAccount)
                {
                    ShowMainMenu = true;
                }
                else
                {
                    var user = _dataStorageService.DataStorageUsers[account.Index];

                    // An expired refresh token means the account cannot be switched to; it is
                    // removed and the list rebuilt. The check uses greater-or-equal, so a token
                    // expiring at 10:00 already counts as expired at 10:00. The alert text is a
                    // fixed string, not a localized key.
                    if (DateTime.Now >= user.AuthenticateResult.RefreshTokenExpireDate)
                    {
                        await UserDialogs.Instance.AlertAsync("Je moet dit account opnieuw toevoegen", "Sessie verlopen");
                        await _accountService.RemoveUserFromDataStorage(account.Index);
                        BuildAccountMenuItems();
                        return;
                    }

                    // The auth result is stored and given to the access token manager before the
                    // login info is loaded. Only after both does the configuration load.
                    await _dataStorageService.StoreAuthenticateResultAsync(user.AuthenticateResult);
                    _accessTokenManager.AuthenticateResult = user.AuthenticateResult;

                    await _dataStorageService.StoreLoginInfoAsync(user.LoginInfo);
                    _applicationContext.Load(user.LoginInfo);

                    // The configuration is cleared before UserConfigurationManager.GetIfNeedsAsync
                    // runs, so the previous account's configuration is not kept in the context.
                    _applicationContext.Configuration = null;
                    await UserConfigurationManager.GetIfNeedsAsync();

                    // The navigation menu items are reset before MainView is set as the main page,
                    // so the new page builds its menu for the new account.
                    NavigationService.ResetNavigationMenuItems();
                    await NavigationService.SetMainPage<MainView>(null, true);
                }
            });
        }

        /// <summary>
        /// On iOS the setter walks MainPage, then the NavigationPage's RootPage as a
        /// MasterDetailPage, then its Detail NavigationPage, and sets the current page's opacity to
        /// 0.5 when the master is shown and to 1 when it is hidden. Any other page structure skips
        /// the dimming without an error. The value is stored and raised after these side effects.
        /// </summary>
        public bool ShowMasterPage
        {
            get => _showMasterPage;
            set
            {
                if (value)
                {
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        var rootPage = DependencyResolver.Resolve<IPageService>().MainPage;
                        if (rootPage is NavigationPage navigationPage)
                        {
                            if (navigationPage.RootPage is MasterDetailPage masterDetailPage)
                            {
                                if (masterDetailPage.Detail is NavigationPage detailPage)
                                {
                                    var detail = detailPage.CurrentPage;
                                    detail.Opacity = 0.5;
                                }
                            }
                        }
                    }
                }
                else
                {
                    ShowMainMenu = true;

                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        var rootPage = DependencyResolver.Resolve<IPageService>().MainPage;
                        if (rootPage is NavigationPage navigationPage)
                        {
                            if (navigationPage.RootPage is MasterDetailPage masterDetailPage)
                            {
                                if (masterDetailPage.Detail is NavigationPage detailPage)
                                {
                                    var detail = detailPage.CurrentPage;
                                    detail.Opacity = 1;
                                }
                            }
                        }
                    }
                }

                _showMasterPage = value;
                RaisePropertyChanged(() => ShowMasterPage);
            }
        }

        /// <summary>
        /// Cancel goes back to the main menu list.
        /// </summary>
        private void HandleCancelCommand()
        {
            ShowMainMenu = true;
        }

        #endregion

        private async Task AddAccount()
        {
            // The register and add-existing options are always offered. The LoginWithMoo option is
            // added only when the customer setting returns true.
            var availableOptions = new List<ActionSheetOption>
            {
                new ActionSheetOption(L.Localize("RegisterNewAccount"), () => NavigationService.SetDetailPageAsync(typeof(RegisterView)).SafeFireAndForgetWithErrorTracking()),
                new ActionSheetOption(L.Localize("AddExistingAccount"), () => NavigationService.SetDetailPageAsync(typeof(LocalAccountView)).SafeFireAndForgetWithErrorTracking())
            };

            // The master page is hidden and the action sheet shown only inside the success
            // callback, so no sheet appears unless the setting is fetched successfully.
            await WebRequestExecuter.Execute(async () => await _customerSettingsAppService.GetLoginWithMooActiveSetting(), result =>
            {
                if (result)
                {
                    availableOptions.Add(new ActionSheetOption(L.Localize("LoginWithMoo"), () => AddAccountWithMoo().SafeFireAndForgetWithErrorTracking()));
                }

                ShowMasterPage = false;

                UserDialogs.Instance.ActionSheet(new ActionSheetConfig
                {
                    Title = L.Localize("WhatDoYouWantToDo"),
                    Options = availableOptions,
                    Cancel = new ActionSheetOption(L.Localize("Cancel"), null)
                });
                
                return Task.CompletedTask;
            }, null, null, true);
        }

        private async Task AddAccountWithMoo()
        {
            await _oAuthService.LoginWithMoo();
        }

        /// <summary>
        /// The confirmation message is formatted with the account's tenant name and full name. The
        /// account is removed by its Index.
        /// </summary>
        private async Task ForgetAccount(NavigationAccountItem user)
        {
            bool accepted = await UserDialogs.Instance.ConfirmAsync(L.Localize("AccountDeleteWarningMessage", user.TenantName, user.FullName), L.Localize("AreYouSure"), L.Localize("Yes"), L.Localize("No"));
            if (accepted)
            {
                ShowMainMenu = true;
                await _accountService.RemoveUserFromDataStorage(user.Index);

                // The header and both lists are rebuilt from the context only when at least one
                // stored account remains. After the last one is removed, nothing is rebuilt here.
                if (_dataStorageService.DataStorageUsers.Any())
                {
                    UserNameAndSurname = _applicationContext.LoginInfo.User.FullName;
                    Photo = new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(_applicationContext.LoginInfo.User.ProfilePictureUrl));

                    BuildMenuItems();
                    BuildAccountMenuItems();
                }
            }
        }
    }
}
