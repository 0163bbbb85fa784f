/*
 * Shows a set of attachments full screen, starting from a chosen item, and offers download and
 * video playback. InitializeAsync takes the collection passed as navigation data and selects the
 * current item. It then reads a tenant setting that says whether downloads are allowed, and asks
 * the server whether the user needs a plus account; together these two flags decide
 * DownloadMediaEnabled. The page-appearing command runs the selection again. A download asks for a
 * platform-specific permission, fetches the bytes and passes them to a platform file manager,
 * while the disabled-download command tells the user why downloading is unavailable.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmHelpers;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.PlusAccount;
using Ralvavik.Belnetix.Services.Permission;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.PlusAccount;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    public class FullScreenImagesViewModel : Base.XamarinViewModel
    {
        private ICommand _pageAppearingCommand;
        private ICommand _downloadMediaCommand;
        private ICommand _downloadMediaDisabledCommand;
        private ICommand _videoTappedCommand;

        private ObservableRangeCollection<AttachmentModel> _media = new ObservableRangeCollection<AttachmentModel>();
        private int _currentIndex;
        private AttachmentModel _currentMedia;
        private bool _downloadMediaActivated;
        private bool _needsPlusAccount;
        private readonly IApplicationContext _applicationContext;
        private readonly IPlusAccountAppService _plusAccountAppService;
        private readonly IPermissionService _permissionService;

        public ICommand PageAppearingCommand => _pageAppearingCommand ?? (_pageAppearingCommand = new AsyncCommandWithErrorTracking(PageAppearing));
        public ICommand DownloadMediaCommand => _downloadMediaCommand ?? (_downloadMediaCommand = new AsyncCommandWithErrorTracking(DownloadMedia));
        public ICommand DownloadMediaDisabledCommand => _downloadMediaDisabledCommand ?? (_downloadMediaDisabledCommand = new AsyncCommandWithErrorTracking(DownloadMediaDisabled));
        public ICommand VideoTappedCommand => _videoTappedCommand ?? (_videoTappedCommand = new AsyncHttpRequestCommand(VideoTapped));

        /// <summary>
        /// Neither flag raises a change for this property when it is set; the change is raised only
        /// after the plus-account check succeeds in InitializeAsync.
        /// </summary>
        public bool DownloadMediaEnabled => !_needsPlusAccount && _downloadMediaActivated;

        public int CurrentIndex
        {
            get => _currentIndex;
            set => SetProperty(ref _currentIndex, value);
        }

        public ObservableRangeCollection<AttachmentModel> Media
        {
            get => _media;
            set => SetProperty(ref _media, value, () => RaisePropertyChanged(() => HasMedia));
        }

        public AttachmentModel CurrentMedia
        {
            get => _currentMedia;
            set
            {
                _currentMedia = value;

                // For a video, only the item with the matching Id keeps IsSelectedMedia and all
                // others are cleared, so GetSelectedMedia returns to this item when the page
                // appears again. For images the flags are left unchanged.
                if (_currentMedia.IsVideo)
                {
                    foreach (var media in Media)
                    {
                        media.IsSelectedMedia = media.Id == CurrentMedia.Id;
                    }
                }

                RaisePropertyChanged(() => CurrentMedia);
            }
        }

        public bool HasMedia => Media.Count > 0;

        public FullScreenImagesViewModel(IApplicationContext applicationContext, IPlusAccountAppService plusAccountAppService, IPermissionService permissionService)
        {
            _applicationContext = applicationContext;
            _plusAccountAppService = plusAccountAppService;
            _permissionService = permissionService;
        }

        public override async Task InitializeAsync(object images)
        {
            // The navigation argument must be an ObservableRangeCollection of AttachmentModel, or
            // the cast throws.
            Media = (ObservableRangeCollection<AttachmentModel>) images;

            await GetSelectedMedia();

            // If the key is missing, TryGetValue leaves downloadMediaActivated null, and the
            // "true" fallback below then treats a missing setting as downloads allowed.
            _applicationContext.Configuration.Setting.Values.TryGetValue("App.TenantManagement.DownloadImagesActivated", out var downloadMediaActivated);
            _downloadMediaActivated = bool.Parse(downloadMediaActivated ?? "true");

            // The success callback stores whether a plus account is needed and raises
            // DownloadMediaEnabled, because that property depends on the stored value.
            await WebRequestExecuter.Execute(async () => await _plusAccountAppService.GetDoesUserNeedPlusAccount(), (result) =>
            {
                _needsPlusAccount = result;

                RaisePropertyChanged(() => DownloadMediaEnabled);

                return Task.CompletedTask;
            }, null, null, false);
        }

        public Task PageAppearing()
        {
            return GetSelectedMedia();
        }

        private async Task GetSelectedMedia()
        {
            // Uses the item already flagged as selected, or else the first item. For A, B, C with
            // B flagged, the index becomes 1. An empty collection gives null, which shows an error
            // alert and leaves the index and current item unchanged.
            var media = Media.FirstOrDefault(a => a.IsSelectedMedia) ?? Media.FirstOrDefault();

            if (media == null)
            {
                await UserDialogs.Instance.AlertAsync(L.Localize("FullScreenImagesError"));

                return;
            }

            // The index and the current item both come from the same element, so the carousel
            // position and CurrentMedia agree.
            CurrentIndex = Media.IndexOf(media);
            CurrentMedia = Media[CurrentIndex];
        }

        private Task DownloadMedia()
        {
            return SetBusyAsync(async () =>
            {
                bool permissionResult;

                // iOS asks for photo-library permission and other platforms for storage-write
                // permission; if permission is refused, nothing is downloaded and no message is
                // shown here.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    permissionResult =  await _permissionService.GetDevicePermissions(PermissionEnum.Photos);
                }
                else
                {
                    permissionResult = await _permissionService.GetDevicePermissions(PermissionEnum.StorageWrite);
                }

                if (permissionResult)
                {
                    // The using declaration disposes the client when the busy lambda ends, after
                    // the bytes have been saved.
                    using var webClient = new WebClient();
                    var bytes = await webClient.DownloadDataTaskAsync(CurrentMedia.DownloadUrl);
                    var fileManager = DependencyService.Resolve<IFileManager>();
                    await fileManager.SaveAndOpenMedia(bytes, CurrentMedia.Filename, CurrentMedia.IsImage);
                }
            }, L.Localize("DownloadingMedia"));
        }

        private Task VideoTapped()
        {
            return ModalService.ShowModalAsync<FullScreenVideoModalView>(CurrentMedia.Src);
        }

        private async Task DownloadMediaDisabled()
        {
            // The school setting is checked first, so its message wins even when the user also
            // lacks a plus account. Otherwise downloads are unavailable because of the plus
            // account, and confirming opens the plus-account modal.
            if (!_downloadMediaActivated)
            {
                await UserDialogs.Instance.AlertAsync(L.Localize("SchoolHasDisabledDownloads"));
            }
            else if (await UserDialogs.Instance.ConfirmAsync(L.Localize("YouNeedAPlusAccount"), okText: L.Localize("MoreInformation"), cancelText: L.Localize("Cancel")))
            {
                await ModalService.ShowModalAsync<MyPlusAccountModalView>(null);
            }
        }
    }
}
