/*
 * Collects a free-text problem report with image attachments and sends it to the feedback service.
 * Images come from two sources: a camera photo started from an action sheet, or a list of files
 * delivered by an App message that PageAdded subscribes to and PageRemoved unsubscribes from. Each
 * image is checked against a per-tenant size limit that InitializeAsync reads from settings.
 * Accepted images are uploaded one at a time, and the returned AttachmentModel is appended to
 * ImagesAttachment. Sending copies those attachments into DTOs, validates the input, and on
 * success goes back and clears the form. InitializeAsync must run before any image arrives,
 * because until then the limit is zero and every non-empty image is rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using AsyncAwaitBestPractices;
using MvvmHelpers;
using Plugin.Media;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.DataStorage;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.feedback;
using Ralvavik.Belnetix.feedback.Dto;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Services;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Services.Permission;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.ViewModels.Base;	
using Ralvavik.Belnetix.Validations;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels
{
    public class ProblemReportViewModel : XamarinViewModel
    {
        /// <summary>
        /// Each command is created on first read and then cached, so a binding always gets the same
        /// instance.
        /// </summary>
        private ICommand _sendProblemReportCommand, _addImageCommand, _openUrlCommand;
        /// <summary>
        /// The raw setting string is kept so the size alert can show the configured figure, while
        /// _imageUploadLimit holds the same limit converted to bytes.
        /// </summary>
        private string _feedbackContent, _imageUploadLimitString;
        private int _imageUploadLimit;
        private readonly IFeedbackAppService _feedbackAppService;
        private readonly IPermissionService _permissionService;
        private readonly IDataStorageManager _dataStorageManager;
        private readonly INavigationService _navigationService;
        private readonly IApplicationContext _applicationContext;


        public ICommand SendProblemReportCommand =>
            _sendProblemReportCommand ?? (_sendProblemReportCommand =
                new AsyncCommandWithErrorTracking(SendProblemReport));

        public ICommand AddImageCommand =>
            _addImageCommand ?? (_addImageCommand = new Command(AddImage));

        public ICommand OpenUrlCommand =>
            _openUrlCommand ?? (_openUrlCommand = new AsyncCommandWithErrorTracking<string>(OpenUrl));

        public string FeedbackContent
        {
            get => _feedbackContent;
            set => SetProperty(ref _feedbackContent, value);
        }

        /// <summary>
        /// Derived from the collection, so these values do not notify on their own, and every add,
        /// remove or replace must raise them explicitly. Height is 200 when there is at least one
        /// image and 0 otherwise.
        /// </summary>
        public bool HasImageAttachments => ImagesAttachment.Count > 0;
        public double GetImagesHeight => HasImageAttachments ? 200 : 0;

        public ObservableRangeCollection<AttachmentModel> ImagesAttachment
        {
            get => _imagesAttachment;
            set => SetProperty(ref _imagesAttachment, value);
        }

        /// <summary>
        /// Unlike the other commands, this one is not cached and is rebuilt on every read.
        /// </summary>
        public ICommand RemoveImageCommand =>
            new Command<AttachmentModel>(RemoveImage);

        ObservableRangeCollection<AttachmentModel> _imagesAttachment = new ObservableRangeCollection<AttachmentModel>();

        public ProblemReportViewModel(IFeedbackAppService feedbackAppService, IPermissionService permissionService, IDataStorageManager dataStorageManager, INavigationService navigationService, IApplicationContext applicationContext)
        {
            _feedbackAppService = feedbackAppService;
            _permissionService = permissionService;
            _dataStorageManager = dataStorageManager;
            _navigationService = navigationService;
            _applicationContext = applicationContext;


        }

        public override Task InitializeAsync(object navigationData)
        {
            // If the key is missing, the out string stays null and the limit falls back to "0",
            // which rejects every image.
            _applicationContext.Configuration.Setting.Values.TryGetValue("App.TenantManagement.ImageUploadLimit",
                out _imageUploadLimitString);
            // The setting is read as megabytes, so "5" becomes 5 * 1024 * 1024 = 5,242,880 bytes.
            // int.Parse throws if the value is not a whole number, and the product fits in int
            // only for values below 2048.
            _imageUploadLimit = int.Parse(_imageUploadLimitString ?? "0") * 1024 * 1024;

            // InitializeAsync calls PageAdded itself, so initialising the view model also
            // registers it and subscribes it to the file message.
            PageAdded();
            return Task.CompletedTask;
        }

        public override void PageAdded()
        {
            base.PageAdded();
            NavigationService.ViewModels.Add(this);
            // The handler passes each delivered file list to UpdateImages, which uploads the files
            // in order.
            MessagingCenter.Instance.SubscribeSafe<App, List<UploadAttachmentModel>>(this,
                MessagingCenterKeys.SelectedFilesFromIntentForFeedback, async (sender, files) => await UpdateImages(files));
        }

        public override void PageRemoved()
        {
            // Dropping the subscription stops later file deliveries from reaching this instance
            // after its page is gone.
            MessagingCenter.Unsubscribe<App, List<UploadAttachmentModel>>(this,
                MessagingCenterKeys.SelectedFilesFromIntentForFeedback);
        }

        public void RemoveImage(AttachmentModel tappedItem)
        {
            ImagesAttachment.Remove(tappedItem);
            // The derived properties change only when the last image is removed, since
            // HasImageAttachments stays true while any image remains.
            if (ImagesAttachment.Count <= 0)
            {
                RaisePropertyChanged(() => HasImageAttachments);
                RaisePropertyChanged(() => GetImagesHeight);
            }
        }

        private Task OpenUrl(string url)
        {
            // new Uri throws on a null, relative or malformed string before the browser is asked
            // to open anything.
            return Browser.OpenAsync(new Uri(url));
        }

        private Task SendProblemReport()
        {
            return SetBusyAsync(async () =>
            {
                List<GetAttachmentOutputDto> imagesList = new List<GetAttachmentOutputDto>();

                // Attachments are copied field by field into output DTOs, in the same order as
                // ImagesAttachment.
                imagesList.AddRange(ImagesAttachment.Select(ia => new GetAttachmentOutputDto
                {
                    BinaryObjectId = ia.BinaryObjectId,
                    Description = ia.Description,
                    FileIcon = ia.FileIcon,
                    Filename = ia.Filename,
                    FileType = ia.FileType,
                    Id = ia.Id,
                    Src = ia.Src,
                    Thumb = ia.Thumb,
                    ToAdd = ia.ToAdd
                }).ToList());

                // The device id is read from storage as a nullable long under the key "DeviceId".
                var input = new SendFeedBackInputDto
                {
                    Content = FeedbackContent,
                    MobileDeviceId = _dataStorageManager.Retrieve<long?>("DeviceId"),
                    SendFromMobile = true,
                    Attachments = imagesList,
                };

                // When validation fails, the warning has already been shown inside Validate, and
                // no request is sent.
                if (!Validate(input))
                {
                    return;
                }

                // The first delegate sends the report and the second runs with the result. All of
                // this happens inside SetBusyAsync.
                await WebRequestExecuter.Execute(async () =>
                {
                    await _feedbackAppService.SendFeedBack(input);
                }, async () =>
                {
                    // Clearing happens only after the send and navigation complete, so the next
                    // report starts empty; a failed send leaves the report in place. Replacing the
                    // collection does not notify the derived properties by itself.
                    await _navigationService.GoBackAsync();

                    UserDialogs.Instance.Toast(L.Localize("ProblemReportedSucceed"));

                    FeedbackContent = "";
                    ImagesAttachment = new ObservableRangeCollection<AttachmentModel>();
                    RaisePropertyChanged(() => ImagesAttachment);
                    RaisePropertyChanged(() => HasImageAttachments);
                    RaisePropertyChanged(() => GetImagesHeight);
                });
            });
        }

        private void AddImage()
        {
            // Each option starts its async flow fire-and-forget with error tracking, so the
            // sheet's callback returns immediately.
            var result = UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                .SetTitle(L.Localize("AddImage"))
                .Add(L.Localize("TakePhoto"), () => TakePhoto().SafeFireAndForgetWithErrorTracking())
                .Add(L.Localize("SelectImages"), () => OpenSelectPictures().SafeFireAndForgetWithErrorTracking())
                .SetCancel(L.Localize("Cancel"))
            );
        }

        private async Task OpenSelectPictures()
        {
            var result = false;

            // iOS needs the Photos permission and other platforms need StorageRead before the
            // picker can open.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                result = await _permissionService
                    .GetDevicePermissions(PermissionEnum.Photos);
            }
            else
            {
                result = await _permissionService
                    .GetDevicePermissions(PermissionEnum.StorageRead);
            }

            if (result)
            {
                // The picker opens only after permission is granted. No image is added here, and
                // picked files arrive through the subscribed message.
                DependencyService.Get<IFileManager>().SelectMultipleMedia(AddAttachmentLocationEnum.Problem);
            }
        }


        private Task UploadImage(UploadAttachmentModel model)
        {
            return SetBusyAsync(async () =>
            {
                // The stream wraps the bytes and is disposed when the lambda ends, whether the
                // upload succeeds or not.
                using var photoStream = new MemoryStream(model.Bytes);
                var attachment = await FileUploadHelper.UploadAsync(photoStream, model.FileName);
                // An image the server refused is reported and left out of the report.
                if (!attachment.Success)
                {
                    await UserDialogs.Instance.AlertAsync(attachment.Reason);
                    return;
                }

                // The collection raises its own change event, and the explicit raises keep the
                // visibility and height bindings in step.
                ImagesAttachment.Add(attachment);
                RaisePropertyChanged(() => ImagesAttachment);
                RaisePropertyChanged(() => HasImageAttachments);
                RaisePropertyChanged(() => GetImagesHeight);
            });
        }

        private async Task TakePhoto()
        {
            var cameraController = new CameraController();
            // The size limit is checked after this resize (max 700 px, quality 80), so the
            // compressed bytes are what must fit.
            // Disposed whether the photo was uploaded, rejected or its upload failed.
            using var photo = await cameraController.TakePhoto(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                AllowCropping = true,
                SaveMetaData = false,
                CompressionQuality = 80, // Specify the quality of compression from 0 to 100
                MaxWidthHeight = 700,
            });

            // A null photo ends the method with no alert and no upload.
            if (photo != null)
            {
                var bytes = System.IO.File.ReadAllBytes(photo.Path);
                var filename = Guid.NewGuid() + ".jpeg";

                // This is the same byte comparison that UpdateImages uses, and the alert shows the
                // configured value as it was set.
                if (bytes.Length > _imageUploadLimit)
                {
                    await UserDialogs.Instance.AlertAsync(
                        L.Localize("AttachmentMaxFileUploadWithoutFileSize", _imageUploadLimitString));
                }
                else
                {
                    await UploadImage(new UploadAttachmentModel()
                    {
                        Bytes = bytes,
                        FileName = filename,
                        Type = FileType.Image
                    });
                }
            }
        }

        /// <summary>
        /// Files are checked and uploaded one after another, and each one that is too large gets
        /// its own alert while the rest continue.
        /// </summary>
        private async Task UpdateImages(List<UploadAttachmentModel> files)
        {
            using var progress =
                UserDialogs.Instance.Progress(L.Localize("UploadProgress"), maskType: MaskType.Gradient);

            IsBusy = true;
            for (int i = 0; i < files.Count; i++)
            {
                // Progress is set before each file with integer maths, so 3 files show 0, 33 and
                // 66 and never reach 100. An empty list shows the dialog and disposes it at once.
                progress.PercentComplete = 100 * i / files.Count;
                int fileSize = files.ElementAt(i).Bytes.Length;
                if (fileSize > _imageUploadLimit)
                {
                    await UserDialogs.Instance.AlertAsync(
                        L.Localize("AttachmentMaxFileUploadWithoutFileSize", _imageUploadLimitString));
                }
                else
                    await UploadImage(files.ElementAt(i));
            }

            IsBusy = false;
        }

        /// <summary>
        /// A shared check that returns true when the data annotations pass, and otherwise shows the
        /// combined messages as a warning and returns false.
        /// </summary>
        private static bool Validate(object input)
        {
            var result = DataAnnotationsValidator.Validate(input);
            if (result.IsValid)
            {
                return true;
            }
            else
            {
                UserDialogHelper.Warn(result.ConsolidatedMessage, LocalizationSource.RemoteTranslation);
                return false;
            }
        }
    }
}
