/*
 * Shows one message with its attachments and comments, and lets the user act on it.
 * InitializeAsync takes the message id from the navigation data and loads the message through the
 * detail app service. The result fills Message, the image and file attachment lists, a preview of
 * up to four images, and Comments. A failed load only sets a flag, which PageAppearing later reads
 * to leave the page. The commands post and delete comments, edit or delete the message, show
 * recipients, open images full screen, and download a file attachment into local storage before
 * handing it to the platform file manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Abp.Application.Services.Dto;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Controls;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Models.Messages;
using Ralvavik.Belnetix.Services.Permission;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ICommand = System.Windows.Input.ICommand;

namespace Ralvavik.Belnetix.ViewModels.Messages
{
    public class MessageDetailViewModel : XamarinViewModel
    {
        private ICommand _openAttachmentCommand;
        /// <summary>
        /// Each command is built on first read and kept in its backing field, so every binding that
        /// reads the property gets the same instance.
        /// </summary>
        public ICommand OpenAttachmentCommand => _openAttachmentCommand ?? (_openAttachmentCommand = new AsyncCommandWithErrorTracking<AttachmentModel>(OpenAttachment));
        private ICommand _openFullscreenImagesCommand;
        public ICommand OpenFullscreenImagesCommand => _openFullscreenImagesCommand ?? (_openFullscreenImagesCommand = new AsyncCommandWithErrorTracking<AttachmentModel>(OpenFullscreenImages));    
        private ICommand _editMessageCommand;
        public ICommand EditMessageCommand => _editMessageCommand ?? (_editMessageCommand = new AsyncCommandWithErrorTracking(EditMessage));  
        private ICommand _deleteMessageCommand;
        public ICommand DeleteMessageCommand => _deleteMessageCommand ?? (_deleteMessageCommand = new AsyncCommandWithErrorTracking(DeleteMessage));    
        private ICommand _postCommentCommand;
        public ICommand PostCommentCommand => _postCommentCommand ?? (_postCommentCommand = new AsyncCommandWithErrorTracking<BorderlessEditor>(PostComment));        
        private ICommand _commentTapped;
        public ICommand CommentTapped => _commentTapped ?? (_commentTapped = new Command<MessageCommentsModel>(CommentClicked));
        private ICommand _showRecipients;
        public ICommand ShowRecipients => _showRecipients ?? (_showRecipients = new AsyncCommandWithErrorTracking(OpenRecipientsModal));
        private ICommand _pageAppearingCommand;
        public ICommand PageAppearingCommand => _pageAppearingCommand ?? (_pageAppearingCommand = new AsyncCommandWithErrorTracking(PageAppearing));
        private ICommand _refreshCommand;
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new AsyncCommandWithErrorTracking(LoadMessageDetail));

        private ObservableRangeCollection<MessageCommentsModel> _comments = new ObservableRangeCollection<MessageCommentsModel>();
        public ObservableRangeCollection<MessageCommentsModel> Comments
        {
            get => _comments;
            set => SetProperty(ref _comments, value);
        }
        public MessageDetailModel Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }
        public string NewComment
        {
            get => _newComment;
            set => SetProperty(ref _newComment, value);
        }
        /// <summary>
        /// Computed from Comments.Count and never stored, so bindings only pick up a new value when
        /// a change is raised for it by hand, as LoadMessageDetail and PostComment do after
        /// replacing Comments.
        /// </summary>
        public string CommentsWithAmount => L.Localize("CommentsWithAmount", Comments.Count);
        private MessageDetailModel _message;
        private string _newComment;
        /// <summary>
        /// Set only by the error callback of LoadMessageDetail and read by PageAppearing; nothing
        /// resets it to false.
        /// </summary>
        private bool _shouldGoBack;
        private long _messageId;

        private readonly IMessageDetailAppService _messageDetailAppService;
        private readonly IPermissionService _permissionService;
        public MessageDetailViewModel(
            IMessageDetailAppService messageDetailAppService,
            IPermissionService permissionService
         )
        {
            _messageDetailAppService = messageDetailAppService;
            _permissionService = permissionService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            PageAdded();
            // navigationData must be a boxed long; unboxing anything else, even a boxed int,
            // throws InvalidCastException before any request is sent.
            _messageId = (long) navigationData;
            return LoadMessageDetail();
        }

        public override void PageAdded()
        {
            base.PageAdded();
        }

        public Task LoadMessageDetail()
        {
            // The request runs inside SetBusyAsync; the first callback handles a successful result
            // and the second handles a failure. Both return a completed task because they do no
            // further asynchronous work.
            return SetBusyAsync(() => WebRequestExecuter.Execute(() => _messageDetailAppService.GetMessage(new GetMessageDetailInputDto
            {
                MessageId = _messageId,
                UseNewWayOfGetAttachment = true
            }), result =>
            {
                Message = ObjectMapper.Map<MessageDetailModel>(result);
                // Images and files arrive as separate lists in the result and are mapped into
                // separate collections on the model, replacing whatever the first mapping put
                // there.
                Message.ImagePostAttachments = ObjectMapper.Map<ObservableRangeCollection<AttachmentModel>>(result.Images);
                Message.OtherPostAttachments = ObjectMapper.Map<ObservableRangeCollection<AttachmentModel>>(result.Files);
                // With no images FixFirstFourImages is skipped, so FirstFourImages keeps whatever
                // the mapping gave it.
                if(Message.ImagePostAttachments.Count > 0)
                {
                    FixFirstFourImages();
                }
                Comments =
                    ObjectMapper.Map<ObservableRangeCollection<MessageCommentsModel>>(
                        result.MessageComments);
                // Setting Comments through SetProperty only notifies Comments, so the derived
                // count text is raised here separately.
                RaisePropertyChanged(() => CommentsWithAmount);
                // Message was assigned before its attachment collections were filled, so its
                // change is raised again so that bindings re-read the finished model.
                RaisePropertyChanged(() => Message);
                return Task.CompletedTask;
            }, error =>
            {
                // No message is shown here; the page is only marked to be left the next time
                // PageAppearing runs.
                _shouldGoBack = true;
                return Task.CompletedTask;
            }));
        }

        public void CommentClicked(MessageCommentsModel comment)
        {
            // Only the user's own comments that are not yet deleted open the action sheet; tapping
            // any other comment does nothing.
            if (comment.IsOwnComment && !comment.IsDeleted)
            {
                UserDialogs.Instance.ActionSheet(new ActionSheetConfig
                {
                    Options = new List<ActionSheetOption>
                    {
                        new ActionSheetOption(L.Localize("Delete"), async () => await DeleteComment(comment))
                    },
                    Cancel = new ActionSheetOption(L.Localize("Cancel"))
                });
            }
        }

        public async Task DeleteComment(MessageCommentsModel comment)
        {
            var accepted = await UserDialogs.Instance.ConfirmAsync(
                L.Localize("ConfirmRemoveComment"),
                L.Localize("AreYouSure"),
                L.Localize("Ok"),
                L.Localize("Cancel"));

            if (accepted)
            {
                await WebRequestExecuter.Execute(
                    () => _messageDetailAppService.DeleteComment(new EntityDto<long>(comment.Id)),
                    () =>
                    {
                        // The comment is updated in place rather than reloaded. It stays in the
                        // list with replacement text, and since IsDeleted is now true, tapping it
                        // no longer offers deletion.
                        comment.IsDeleted = true;
                        comment.Text = L.Localize("CommentIsDeleted");
                        return Task.CompletedTask;
                    });
            }
        }

        public async Task PageAppearing()
        {
            if (_shouldGoBack)
            {
                // A null result from GoBackAsync is taken to mean there was nothing to go back to,
                // so the notifications view is set as the detail page instead.
                if (await NavigationService.GoBackAsync() == null)
                {
                    await NavigationService.SetDetailPageAsync(typeof(NotificationsView), null, false);
                }
            }
        }
      
        /// <summary>
        /// Posts the comment via API and refills the Comments with the result
        /// </summary>
        /// <returns>The comment.</returns>
        private Task PostComment(BorderlessEditor editor)
        {
            // Null or empty text returns at once without a request. Text made only of whitespace
            // is still posted.
            if (!string.IsNullOrEmpty(NewComment))
            {
                return SetBusyAsync(async () =>
                {
                    var newComment = new CreateMessageCommentDto
                    {
                        Content = NewComment,
                        MessageId = _messageId
                    };

                    await WebRequestExecuter.Execute(() => _messageDetailAppService.CreateMessageComment(newComment),
                        result =>
                        {
                            // The server answers with the full comment list, which replaces
                            // Comments instead of being appended to it.
                            var mappedComments =
                                ObjectMapper.Map<ObservableRangeCollection<MessageCommentsModel>>(result);
                            Comments = mappedComments;
                            NewComment = "";
                            RaisePropertyChanged(() => Comments);
                            RaisePropertyChanged(() => CommentsWithAmount);
                            return Task.CompletedTask;
                        });
                    editor.IsEnabled = false;
                    editor.IsEnabled = true;
                });
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Navigates to the <see cref="MessageCreateView"/> with the Id of the Message as navigation data
        /// </summary>
        /// <returns>The message.</returns>
        private Task EditMessage()
        {
            return SetBusyAsync(() => NavigationService.SetDetailPageAsync(typeof(MessageCreateView), _messageId));
        }

        /// <summary>
        /// Deletes the message via API and navigates to the message list
        /// </summary>
        /// <returns>The message.</returns>
        private async Task DeleteMessage()
        {
            var accepted = await UserDialogs.Instance.ConfirmAsync(
                L.Localize("ConfirmLeavePost"),
                null,
                L.Localize("Ok"),
                L.Localize("Cancel"));

            if (accepted)
            {
                await SetBusyAsync(() =>
                {
                    // On success the detail page is replaced by the message list; the page is only
                    // left when the user confirms and the call succeeds.
                    return WebRequestExecuter.Execute(
                    () => _messageDetailAppService.DeleteMessageAsReceiver(new EntityDto<long>(_messageId)),
                    () => NavigationService.SetDetailPageAsync(typeof(MessageListView), _messageId, false),
                    null,
                    null,
                    true);
                });
            }
        }

        private Task OpenRecipientsModal()
        {
            // Passes the loaded message's recipients to the modal as its data.
            return ModalService.ShowModalAsync<MessageRecipientModalView>(Message.Recipients);
        }

        /// <summary>
        /// Opens the fullscreen images with the images of the given message
        /// </summary>
        /// <returns>The fullscreen images.</returns>
        public async Task OpenFullscreenImages(AttachmentModel item)
        {
            // Exactly one image ends up flagged as selected, and the full-screen view receives the
            // whole list together with that flag.
            Message.ImagePostAttachments.ForEach(ipa => ipa.IsSelectedMedia = false);
            item.IsSelectedMedia = true;
            await NavigationService.SetDetailPageAsync(typeof(FullScreenImagesView), Message.ImagePostAttachments);
        }
        /// <summary>
        /// Gets the first *four* images and fills them in a specific property of the Message Model
        /// </summary>
        /// <returns>The first *four* images.</returns>
        private void FixFirstFourImages()
        {
            // Example with 7 images: FirstFourImages holds the first four, and the fourth gets
            // AmountOfMedia "+ 3" and ShowMoreMedia true. With 4 or fewer images there is no
            // overlay.
            if(Message.ImagePostAttachments.Count > 4)
            {
                Message.FirstFourImages = new ObservableRangeCollection<AttachmentModel>(Message.ImagePostAttachments.Take(4));
                var amountOfRestMedia = Message.ImagePostAttachments.Count - 4;
                // Take copies references, so this also changes the fourth item inside
                // ImagePostAttachments, and the full-screen view sees the same item.
                Message.FirstFourImages[3].AmountOfMedia = "+ " + amountOfRestMedia;
                Message.FirstFourImages[3].ShowMoreMedia = true;
            }
            else
            {
                // Here FirstFourImages is the same collection instance as ImagePostAttachments,
                // not a copy.
                Message.FirstFourImages = Message.ImagePostAttachments;
            }
        }

        /// <summary>
        /// Downloads the *other attachment* and opens it
        /// </summary>
        /// <returns>The *other* attachment.</returns>
        private async Task OpenAttachment(AttachmentModel item)
        {
            await SetBusyAsync(async () =>
            {
                var fileManager = DependencyService.Resolve<IFileManager>();
                // When permission is not granted, nothing is downloaded and the user gets no
                // message from this method.
                bool result = await _permissionService.GetDevicePermissions(PermissionEnum.StorageWrite);

                var downloadFolder = fileManager.DownloadLocation();
                if (result)
                {
                    using WebClient webClient = new WebClient();
                    byte[] bytes = await webClient.DownloadDataTaskAsync(item.DownloadUrl);
                    var extension = "";

                    var rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
                    // downloadFolder is a folder name under the app's local storage; OpenIfExists
                    // reuses it on later downloads.
                    var appFolder = await rootFolder.CreateFolderAsync(downloadFolder, PCLStorage.CreationCollisionOption.OpenIfExists);
                    extension = Path.GetExtension(item.Filename);
                    // The name is built from the description plus the extension of the original
                    // file name. Example: description "a/b" and filename "x.pdf" give "a_b.pdf".
                    var fileName = ToLocalFileName(item.Description + extension);
                    // ReplaceExisting overwrites an earlier download with the same name, so
                    // opening the same attachment twice leaves one file.
                    var file = await appFolder.CreateFileAsync(fileName, PCLStorage.CreationCollisionOption.ReplaceExisting);

                    using (var fileHandler = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                    {
                        await fileHandler.WriteAsync(bytes, 0, bytes.Length);
                    }
                    // The file manager receives the folder name and file name, not the full path
                    // from PCLStorage.
                    fileManager.OpenFile(downloadFolder, fileName);
                }
            });
        }

        /// <summary>
        /// Turns any text into a single file-name segment. Null becomes an empty string, and
        /// invalid characters become underscores.
        /// </summary>
        private static string ToLocalFileName(string name)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            // Both '/' and '\\' are replaced explicitly because the set from
            // GetInvalidFileNameChars depends on the platform.
            var fileName = new string((name ?? string.Empty)
                .Select(c => invalidChars.Contains(c) || c == '/' || c == '\\' ? '_' : c)
                .ToArray());
            // A name made only of dots, such as "..", would point to a folder reference, so its
            // dots become underscores, giving "__". Other names are returned unchanged.
            return fileName.Trim('.').Length == 0 ? fileName.Replace('.', '_') : fileName;
        }
    }
}
