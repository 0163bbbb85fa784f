/*
 * Drives a screen for writing a new message or editing an existing one. The screen gathers a
 * title, content, recipients, two attachment lists and a comments flag. InitializeAsync decides
 * the mode: a navigation value that parses as an int loads that message, and anything else starts
 * a blank one. PageAdded subscribes to MessagingCenter so that picked files, recipients found in
 * the search modal and edited group recipients flow back in, and PageRemoved drops those
 * subscriptions. CreateMessage merges both attachment lists and the recipients into one DTO,
 * validates it, sends it and returns to the message list. Image uploads are checked against a
 * per-tenant size limit read from settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using MvvmHelpers;
using Plugin.Media.Abstractions;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Models.Messages;
using Ralvavik.Belnetix.Services;
using Ralvavik.Belnetix.Services.Permission;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.Messages;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ralvavik.Belnetix.Core.Threading;

namespace Ralvavik.Belnetix.ViewModels.Messages
{
    /// <summary>
    /// Bindable state for the compose/edit page, with commands that open pickers and modals and
    /// then fold their results back into the collections below.
    /// </summary>
    public class MessageCreateViewModel : XamarinViewModel
    {
        //commands
        private ICommand _deleteMessageCommand;
        private ICommand _createMessageCommand;
        private ICommand _groupTappedCommand;
        private ICommand _removeRecipientCommand;
        private ICommand _addAttachmentCommand;
        private ICommand _removeImageCommand;
        private ICommand _removeFileCommand;
        private ICommand _addImageCommand;
        private ICommand _openRecipientSearchModalCommand;

        private string _messageTitle;
        /// <summary>
        /// Collections are changed in place, so methods that mutate them raise HasRecipients,
        /// IsSaveEnabled and similar properties by hand; the setters only notify when a whole
        /// collection is replaced.
        /// </summary>
        private ObservableRangeCollection<UserMessageRecipientModel> _recipients = new ObservableRangeCollection<UserMessageRecipientModel>();
        private string _messageContent;
        /// <summary>
        /// Holds non-image, non-video attachments; images and videos go to _imageAttachments
        /// instead. Both lists are sent together on save.
        /// </summary>
        private ObservableRangeCollection<AttachmentModel> _attachments = new ObservableRangeCollection<AttachmentModel>();
        private ObservableRangeCollection<AttachmentModel> _imageAttachments = new ObservableRangeCollection<AttachmentModel>();
        /// <summary>
        /// Starts true, but InitializeAsync overwrites it from the loaded message or from the
        /// tenant default setting.
        /// </summary>
        private bool _commentsAllowed = true;
        private bool _isEdit;
        private DataUrlImageSource _profilePicture;
        private string _name;
        /// <summary>
        /// Raw setting text, in megabytes, used as the number shown in the too-large alert.
        /// </summary>
        private string _imageUploadLimitString;
        /// <summary>
        /// The same limit in bytes. For example, a setting of "5" gives 5 * 1024 * 1024 = 5242880,
        /// and a missing setting gives 0, so any non-empty image is rejected.
        /// </summary>
        private int _imageUploadLimit;
        private readonly IPermissionService _permissionService;
        private readonly IMessageEditAppService _messageEditAppService;
        private readonly IApplicationContext _applicationContext;

        /// <summary>
        /// Each command is built on first access and then reused, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand DeleteMessageCommand => _deleteMessageCommand ?? (_deleteMessageCommand = new AsyncHttpRequestCommand(DeleteMessage));
        public ICommand CreateMessageCommand => _createMessageCommand ?? (_createMessageCommand = new AsyncHttpRequestCommand(CreateMessage));
        public ICommand GroupTappedCommand => _groupTappedCommand ?? (_groupTappedCommand = new AsyncCommandWithErrorTracking<UserMessageRecipientModel>(GroupTapped));
        public ICommand RemoveRecipientCommand => _removeRecipientCommand ?? (_removeRecipientCommand = new Command<UserMessageRecipientModel>(RemoveRecipient));
        public ICommand AddAttachmentCommand => _addAttachmentCommand ?? (_addAttachmentCommand = new AsyncCommandWithErrorTracking(OpenSelectFiles));
        public ICommand RemoveImageCommand => _removeImageCommand ?? (_removeImageCommand = new Command<AttachmentModel>(RemoveImage));
        public ICommand RemoveFileCommand => _removeFileCommand ?? (_removeFileCommand = new Command<AttachmentModel>(RemoveOtherAttachment));
        public ICommand AddImageCommand => _addImageCommand ?? (_addImageCommand = new Command(AddImage));
        public ICommand OpenRecipientSearchModalCommand => _openRecipientSearchModalCommand ?? (_openRecipientSearchModalCommand = new AsyncCommandWithErrorTracking(OpenRecipientSearchModal));

        public bool HasRecipients => Recipients.Any();

        /// <summary>
        /// Editing only requires not being busy; a new message also needs at least one recipient.
        /// For example, with no recipients and not busy, this is false when creating and true when
        /// editing.
        /// </summary>
        public bool IsSaveEnabled => IsEdit ? IsNotBusy : HasRecipients && IsNotBusy;

        /// <summary>
        /// Fixed row height for the image strip; 0 collapses it when there are no images or videos.
        /// </summary>
        public double GetImagesHeight => HasImageAttachments ? 200 : 0;

        public bool HasImageAttachments => ImageAttachments.Any();

        public bool HasOtherAttachments => Attachments.Any();

        /// <summary>
        /// Null for a new message, and set from the loaded message in edit mode. It is sent as the
        /// DTO Id on save, and DeleteMessage reads Id.Value, so deleting needs a loaded message.
        /// </summary>
        private long? Id { get; set; }

        public string MessageTitle
        {
            get => _messageTitle;
            set => SetProperty(ref _messageTitle, value);
        }

        public ObservableRangeCollection<UserMessageRecipientModel> Recipients
        {
            get => _recipients;
            set => SetProperty(ref _recipients, value, () => { RaisePropertyChanged(() => HasRecipients); });
        }

        public string MessageContent
        {
            get => _messageContent;
            set => SetProperty(ref _messageContent, value);
        }

        public ObservableRangeCollection<AttachmentModel> Attachments
        {
            get => _attachments;
            set => SetProperty(ref _attachments, value, () => { RaisePropertyChanged(() => HasOtherAttachments); });
        }

        public ObservableRangeCollection<AttachmentModel> ImageAttachments
        {
            get => _imageAttachments;
            set => SetProperty(ref _imageAttachments, value);
        }

        public bool CommentsAllowed
        {
            get => _commentsAllowed;
            set => SetProperty(ref _commentsAllowed, value);
        }

        public string Title => IsEdit ? L.Localize("EditMessage") : L.Localize("NewMessage");

        public bool IsEdit
        {
            get => _isEdit;
            set => SetProperty(ref _isEdit, value);
        }

        public DataUrlImageSource ProfilePicture
        {
            get => _profilePicture;
            set => SetProperty(ref _profilePicture, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public MessageCreateViewModel(IPermissionService permissionService, IMessageEditAppService messageEditAppService, IApplicationContext applicationContext)
        {
            _permissionService = permissionService;
            _messageEditAppService = messageEditAppService;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Builds the create-or-update request from the current state and sends it inside a busy
        /// scope. The final callback re-raises IsSaveEnabled once busy ends.
        /// </summary>
        private Task CreateMessage()
        {
            return SetBusyAsync(() =>
            {
                // Raised after entering busy so the save button disables while the request runs.
                RaisePropertyChanged(() => IsSaveEnabled);
                var attachments = new List<GetAttachmentOutputDto>();
                // Images and videos come first, then other files. Both are copied field by field
                // into the same DTO type, so ToAdd and Id travel with each one.
                attachments.AddRange(ImageAttachments.Select(ia => new GetAttachmentOutputDto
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
                attachments.AddRange(Attachments.Select(ia => new GetAttachmentOutputDto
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

                var recipients = new List<UserMessageRecipientDto>();
                // Recipients, including group entries with their edited selections, are converted
                // through the shared ObjectMapper.
                var mappedReceipents = ObjectMapper.Map<List<UserMessageRecipientDto>>(Recipients);
                recipients.AddRange(mappedReceipents);
                // Content has its newlines turned into paragraphs by ReplaceNewLineWithParagraph
                // before sending.
                var input = new CreateOrUpdateMessageDto
                {
                    Id = Id,
                    Title = MessageTitle,
                    Content = MessageContent.ReplaceNewLineWithParagraph(),
                    CommentsEnabled = CommentsAllowed,
                    Attachments = attachments,
                    Recipients = recipients
                };

                // On validation failure a warning has already been shown, and no request is made.
                if (!Validate(input)) return Task.CompletedTask;

                // The list page is opened only after the server call succeeds.
                return WebRequestExecuter.Execute(() => _messageEditAppService.CreateOrEditMessage(input), async () =>
                    {
                        await NavigationService.SetDetailPageAsync(typeof(MessageListView), null);
                    }
                );
            }, null, () => { RaisePropertyChanged(() => IsSaveEnabled); });
        }

        /// <summary>
        /// Runs data-annotation validation on the DTO and shows all failures as one consolidated
        /// warning, translated through the remote source.
        /// </summary>
        static bool Validate(object input)
        {
            var validateProperties = DataAnnotationsValidator.Validate(input);
            if (validateProperties.IsValid) return true;
            var message = validateProperties.ConsolidatedMessage;
            UserDialogHelper.Warn(message, LocalizationSource.RemoteTranslation);
            return false;
        }

        /// <summary>
        /// Removes the exact instance the row was bound to. The three notifications are needed
        /// because Remove on the collection doesn't raise the derived properties.
        /// </summary>
        private void RemoveRecipient(UserMessageRecipientModel input)
        {
            Recipients.Remove(input);
            RaisePropertyChanged(() => Recipients);
            RaisePropertyChanged(() => IsSaveEnabled);
            RaisePropertyChanged(() => HasRecipients);
        }

        /// <summary>
        /// Reads the image limit, subscribes to messages and fills the header before loading; the
        /// busy scope then either loads the message to edit or applies new-message defaults.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            // If the key is absent, TryGetValue leaves the field null, and the next line treats
            // that as 0.
            _applicationContext.Configuration.Setting.Values.TryGetValue("App.TenantManagement.ImageUploadLimit", out _imageUploadLimitString);
            _imageUploadLimit = Convert.ToInt32(_imageUploadLimitString ?? "0") * 1024 * 1024;

            // Called here so the MessagingCenter subscriptions exist before any modal or picker
            // can reply.
            PageAdded();
            ProfilePicture = new DataUrlImageSource(_applicationContext.LoginInfo.User.ProfilePictureUrl.ChangeLocalHost());
            Name = _applicationContext.LoginInfo.User.FullName;
            return SetBusyAsync(() =>
                {
                    // Only a value whose ToString parses as an int selects edit mode; null or any
                    // other value takes the new-message path below.
                    if (navigationData != null && int.TryParse(navigationData.ToString(), out var messageId))
                    {
                        IsEdit = true;
                        var input = new GetMessageForEditInputDto
                        {
                            MessageId = messageId,
                            UseNewWayOfGetAttachment = true
                        };
                        // Errors are not shown in a dialog here, so a failed load leaves the form
                        // empty but still in edit mode.
                        return WebRequestExecuter.Execute(() => _messageEditAppService.GetIndividualMessageForEdit(input), result =>
                        {
                            Id = result.Id;
                            MessageTitle = result.Title;
                            MessageContent = result.Content;
                            CommentsAllowed = result.CommentsEnabled;
                            // Each attachment is mapped once; images and videos go to the image
                            // strip and everything else to the file list. The notifications repeat
                            // on every pass, so bindings update even when only one list changed.
                            foreach (var inputAttachment in result.Attachments)
                            {
                                var mappedAttachment = ObjectMapper.Map<AttachmentModel>(inputAttachment);
                                if (mappedAttachment.IsImage || mappedAttachment.IsVideo)
                                {
                                    ImageAttachments.Add(mappedAttachment);
                                }
                                else
                                {
                                    Attachments.Add(mappedAttachment);
                                }
                                RaisePropertyChanged(() => HasImageAttachments);
                                RaisePropertyChanged(() => ImageAttachments);
                                RaisePropertyChanged(() => GetImagesHeight);
                                RaisePropertyChanged(() => Attachments);
                                RaisePropertyChanged(() => HasOtherAttachments);
                            }

                            return Task.CompletedTask;
                        }, showErrorsDialogs: false);
                    }
                    // Reached only for a new message, since the edit branch returns above.
                    IsEdit = false;
                    _applicationContext.Configuration.Setting.Values.TryGetValue("App.TenantManagement.MessageReactionsStandardOn", out var messageReactionsStandardOn);
                    // Defaults to true when the setting is absent; bool.Parse throws on any text
                    // other than true or false, ignoring case.
                    CommentsAllowed = bool.Parse(messageReactionsStandardOn ?? "true");
                    return Task.CompletedTask;
                }, null, () => { RaisePropertyChanged(() => IsSaveEnabled); }
            );
        }

        /// <summary>
        /// Registers this view model with the navigation service and wires three message handlers;
        /// PageRemoved must remove the same three.
        /// </summary>
        public override void PageAdded()
        {
            base.PageAdded();
            NavigationService.ViewModels.Add(this);
            // Files delivered by the App are uploaded in the background; errors are tracked rather
            // than awaited here.
            MessagingCenter.Instance.SubscribeSafe<App, List<UploadAttachmentModel>>(this, "SelectedFilesFromIntentForMessages", (sender, files) => { UpdateImages(files).SafeFireAndForgetWithErrorTracking(); });
            MessagingCenter.Instance.SubscribeSafe<MessageRecipientSearchModalViewModel, List<RecipientDto>>(this, "RecipientsAdded", (sender, list) => HandleRecipientsAdded(list).SafeFireAndForget());
            // Rebuilds a group entry after its recipients were edited in the modal. It collects
            // selected members, staff and carers, keeps one entry per UserId, and stores that
            // count. For example, a user selected both as staff and as a carer counts once.
            MessagingCenter.Instance.SubscribeSafe<GroupRecipientsEditModalViewModel, UserMessageRecipientModel>(this, "RecipientsChanged", (sender, item) =>
            {
                var recipients = new List<MessageToUserDto>();
                recipients.AddRange(item.MemberRecipients.Where(c => c.IsSelected));
                recipients.AddRange(item.StaffRecipients.Where(c => c.IsSelected));
                foreach (var recipient in item.CarerRecipients)
                {
                    recipients.AddRange(recipient.Carers.Where(c => c.IsSelected));
                }
                recipients = recipients.GroupBy(r => r.UserId).Select(r => r.First()).ToList();
                item.RecipientCount = recipients.Count;
                // Matches by Id. If no group matches, FirstOrDefault gives null, IndexOf returns
                // -1 and nothing is replaced.
                var foundItem = Recipients.FirstOrDefault(x => x.Id == item.Id);
                var foundIndex = Recipients.IndexOf(foundItem);
                if (foundIndex != -1)
                {
                    // Index assignment raises a Replace change so the bound row shows the new
                    // count.
                    Recipients[foundIndex] = item;
                }
            });
        }

        /// <summary>
        /// The sender types and message keys must match those in PageAdded exactly, or the handlers
        /// keep firing after the page is gone.
        /// </summary>
        public override void PageRemoved()
        {
            MessagingCenter.Unsubscribe<App, List<UploadAttachmentModel>>(this, "SelectedFilesFromIntentForMessages");
            MessagingCenter.Unsubscribe<MessageRecipientSearchModalViewModel, List<RecipientDto>>(this, "RecipientsAdded");
            MessagingCenter.Unsubscribe<GroupRecipientsEditModalViewModel, UserMessageRecipientModel>(this, "RecipientsChanged");
        }

        /// <summary>
        /// Opens the group editor on the tapped entry; its changes come back through the
        /// RecipientsChanged subscription.
        /// </summary>
        private Task GroupTapped(UserMessageRecipientModel group)
        {
            return SetBusyAsync(() => ModalService.ShowModalAsync<GroupRecipientsEditModalView>(group));
        }

        /// <summary>
        /// Asks for confirmation first; on cancel it returns before entering busy or calling the
        /// server.
        /// </summary>
        private async Task DeleteMessage()
        {
            var accepted = await UserDialogs.Instance.ConfirmAsync(L.Localize("ConfirmRemovePost"), L.Localize("AreYouSure"), L.Localize("Ok"), L.Localize("Cancel"));
            if (!accepted) return;
            await SetBusyAsync(async () =>
            {
                // A failed delete shows its error and keeps the message open.
                await WebRequestExecuter.Execute(() => _messageEditAppService.DeleteMessage(new EntityDto<long>(Id.Value)),
                    () => NavigationService.SetDetailPageAsync(typeof(MessageListView), null));
            });
        }

        /// <summary>
        /// The modal returns its choice through the RecipientsAdded subscription, not through this
        /// task.
        /// </summary>
        private Task OpenRecipientSearchModal()
        {
            return ModalService.ShowModalAsync<MessageRecipientSearchModalView>(null);
        }

        /// <summary>
        /// Sends the chosen recipients to the server to expand them into user or group entries. It
        /// appends only entries whose Id is not already in Recipients, using one AddRange so the
        /// list raises a single Add notification.
        /// </summary>
        private Task HandleRecipientsAdded(List<RecipientDto> list)
        {
            return SetBusyAsync(() =>
            {
                var input = new GetUsersForRecipientsDto { Recipients = list };
                return WebRequestExecuter.Execute(() => _messageEditAppService.FindUsersForRecipients(input), result =>
                {
                    var items = new ObservableRangeCollection<UserMessageRecipientModel>();
                    foreach (var item in result)
                    {
                        // Duplicates are checked only against the existing list, not within the
                        // server result itself.
                        if (Recipients.All(r => r.Id != item.Id))
                        {
                            items.Add(ObjectMapper.Map<UserMessageRecipientModel>(item));
                        }
                    }
                    Recipients.AddRange(items, NotifyCollectionChangedAction.Add);
                    RaisePropertyChanged(() => Recipients);
                    RaisePropertyChanged(() => HasRecipients);
                    return Task.CompletedTask;
                }, showErrorsDialogs: false);
            }, L.Localize("AddingNewRecipients"), () => { RaisePropertyChanged(() => IsSaveEnabled); });
        }

        /// <summary>
        /// Offers the same allowed extension list on Android, iOS and UWP, then uploads the one
        /// picked file inside a busy scope.
        /// </summary>
        private Task OpenSelectFiles()
        {
            IFileManager manager = DependencyService.Get<IFileManager>();
            var fileTypes = manager.GetAllowedFileExtensions();
            var options = new PickOptions
            {
                FileTypes = new FilePickerFileType(
                    new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        {DevicePlatform.Android, fileTypes},
                        {DevicePlatform.iOS, fileTypes},
                        {DevicePlatform.UWP, fileTypes},
                    }),
                PickerTitle = L.Localize("SelectFile")
            };
            return SetBusyAsync(async () =>
            {
                //Get file and open
                var pickedFile = await FilePicker.PickAsync(options);

                // PickAsync returns null when the user cancels, and nothing happens then.
                if (pickedFile != null)
                {
                    using var stream = await pickedFile.OpenReadAsync();
                    var attachment = await FileUploadHelper.UploadAsync(stream, pickedFile.FileName);
                    // A failed upload shows its reason, but the attachment is still added below if
                    // it carries a non-zero Id.
                    if (!attachment.Success)
                    {
                        await UserDialogs.Instance.AlertAsync(attachment.Reason);
                    }

                    if (attachment.Id != 0)
                    {
                        Attachments.Add(attachment);
                        RaisePropertyChanged(() => Attachments);
                        RaisePropertyChanged(() => HasOtherAttachments);
                    }
                }
            });
        }

        /// <summary>
        /// Removing a file doesn't affect IsSaveEnabled, so only HasOtherAttachments is raised.
        /// </summary>
        public void RemoveOtherAttachment(AttachmentModel tappedItem)
        {
            Attachments.Remove(tappedItem);
            RaisePropertyChanged(() => HasOtherAttachments);
        }

        /// <summary>
        /// Shows a sheet with camera and gallery options; each starts its task without awaiting it,
        /// so errors surface through error tracking rather than here.
        /// </summary>
        private void AddImage()
        {
            UserDialogs.Instance.ActionSheet(new ActionSheetConfig
            {
                Title = L.Localize("AddImage"),
                Options = new List<ActionSheetOption>
                {
                    new ActionSheetOption(L.Localize("TakePhoto"), () => TakePhoto().SafeFireAndForgetWithErrorTracking()),
                    new ActionSheetOption(L.Localize("SelectImages"), () => OpenSelectPictures().SafeFireAndForgetWithErrorTracking()),
                },
                Cancel = new ActionSheetOption(L.Localize("Cancel"))
            });
        }

        /// <summary>
        /// iOS asks for photo-library permission and other platforms ask for storage read. When
        /// permission is granted, the platform multi-select opens for the Message location. This
        /// method returns no media and adds nothing to ImageAttachments itself.
        /// </summary>
        private async Task OpenSelectPictures()
        {
            bool result;

            //specific device check
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                result = await _permissionService.GetDevicePermissions(PermissionEnum.Photos);
            }
            else
            {
                result = await _permissionService.GetDevicePermissions(PermissionEnum.StorageRead);
            }

            if (result)
            { 
                DependencyService.Get<IFileManager>().SelectMultipleMedia(AddAttachmentLocationEnum.Message);
            }
        }

        /// <summary>
        /// Uploads files one by one under a progress dialog and sets IsBusy directly instead of
        /// through SetBusyAsync.
        /// </summary>
        private async Task UpdateImages(List<UploadAttachmentModel> files)
        {
            using (var progress = UserDialogs.Instance.Progress(L.Localize("UploadProgress"), null, null, true, MaskType.None))
            {
                IsBusy = true;
                for (int i = 0; i < files.Count; i++)
                {
                    // Computed before each upload with integer division, so 4 files show 0, 25, 50
                    // and 75 percent, and the dialog closes without showing 100.
                    progress.PercentComplete = 100 * i / files.Count;
                    var fileSize = files.ElementAt(i).Bytes.Length;
                    
                    // Files larger than the byte limit are skipped with an alert, and the loop
                    // moves on to the next file.
                    if (fileSize > _imageUploadLimit)
                    {
                        await UserDialogs.Instance.AlertAsync(L.Localize("AttachmentMaxFileUploadWithoutFileSize", _imageUploadLimitString));
                    }
                    else await UploadImage(files.ElementAt(i));
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Wraps the bytes in a memory stream that is disposed once the upload returns.
        /// </summary>
        private async Task UploadImage(UploadAttachmentModel model)
        {
            var photoStream = new System.IO.MemoryStream(model.Bytes);
            using (photoStream)
            {
                var attachment = await FileUploadHelper.UploadAsync(photoStream, model.FileName);
                // An image the server refused is reported and left out of the message.
                if (!attachment.Success)
                {
                    await UserDialogs.Instance.AlertAsync(attachment.Reason);
                    return;
                }

                // Only successful uploads reach this point; the three notifications refresh the
                // strip, its visibility and its height.
                ImageAttachments.Add(attachment);
                RaisePropertyChanged(() => HasImageAttachments);
                RaisePropertyChanged(() => ImageAttachments);
                RaisePropertyChanged(() => GetImagesHeight);
            }
        }

        /// <summary>
        /// The height and visibility change only when the list becomes empty, so they are raised
        /// only then.
        /// </summary>
        public void RemoveImage(AttachmentModel tappedItem)
        {
            ImageAttachments.Remove(tappedItem);
            if (ImageAttachments.Count <= 0)
            {
                RaisePropertyChanged(() => GetImagesHeight);
                RaisePropertyChanged(() => HasImageAttachments);
            }
        }

        /// <summary>
        /// Captures a rear-camera photo at up to 700 pixels, with cropping, quality 80 and no
        /// metadata, then uploads it if it fits the size limit.
        /// </summary>
        private async Task TakePhoto()
        {
            var cameraController = new CameraController();
            var photo = await cameraController.TakePhoto(new StoreCameraMediaOptions
            {
                DefaultCamera = CameraDevice.Rear,
                PhotoSize = PhotoSize.MaxWidthHeight,
                AllowCropping = true,
                SaveMetaData = false,
                CompressionQuality = 80,
                MaxWidthHeight = 700,
            });

            // TakePhoto yields null when the capture is cancelled, and nothing is done then.
            if (photo != null)
            {
                var photoBytes = System.IO.File.ReadAllBytes(photo.Path);
                // A fresh GUID name avoids clashes between captures.
                var filename = Guid.NewGuid() + ".jpeg";
                if (photoBytes.Length > _imageUploadLimit)
                {
                    await UserDialogs.Instance.AlertAsync(L.Localize("AttachmentMaxFileUploadWithoutFileSize", _imageUploadLimitString));
                }
                else
                {
                    await SetBusyAsync(async () =>
                    {
                        await UploadImage(new UploadAttachmentModel
                        {
                            Bytes = photoBytes,
                            FileName = filename,
                            Type = FileType.Image
                        });
                    });
                }
                // Disposed after either branch, whether the photo was rejected for size or
                // uploaded.
                photo.Dispose();
            }
        }
    }
}
