/*
 * Backs the detail page of one timeline post. It loads the post by id through the timeline app
 * service, turns it into a detail model with the timeline service, and exposes commands for
 * liking, commenting, editing and deleting comments, answering sign-up requests, opening
 * attachments and navigating. Most server calls go through WebRequestExecuter.Execute with a
 * success callback that writes the result back into Post, and comment lists are then given rebuilt
 * author pictures. InitializeAsync must run first with a boxed long id, because nearly every
 * command reads Post. A failed load sets ShouldGoBack, which the next PageAppearing turns into
 * backward navigation.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Flurl;
using FFImageLoading.Forms;
using Flurl.Http;
using MvvmHelpers;
using Newtonsoft.Json;
using PCLStorage;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Constants.Enums;
using Ralvavik.Belnetix.Controls;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Timeline;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FileAccess = PCLStorage.FileAccess;
using Xamarin.CommunityToolkit.Extensions;
using Ralvavik.Belnetix.Timeline;
using Ralvavik.Belnetix.Timeline.Dto;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Services.Permission;
using Ralvavik.Belnetix.Services.Timeline;
using Command = Xamarin.Forms.Command;
using Ralvavik.Belnetix.Models.Common;
using XamarinViewModel = Ralvavik.Belnetix.ViewModels.Base.XamarinViewModel;
using System.IO;

namespace Ralvavik.Belnetix.ViewModels.Timeline
{
    /// <summary>
    /// Holds the loaded post, and the flag that allows only one comment to be edited at a time.
    /// </summary>
    public class PostDetailsViewModel : XamarinViewModel
    {
        #region Commands

        /// <summary>
        /// Each command is created on its first read through ??= and then cached, so bindings
        /// always get the same instance.
        /// </summary>
        private ICommand _openOtherAttachment;
        public ICommand OpenOtherAttachment => _openOtherAttachment ??= new AsyncCommandWithErrorTracking<AttachmentModel>(OpenAttachment);
        private ICommand _pageAppearingCommand;
        public ICommand PageAppearingCommand => _pageAppearingCommand ??= new AsyncCommandWithErrorTracking(PageAppearing);
        private ICommand _toggleLikeCommand;
        public ICommand ToggleLikeCommand => _toggleLikeCommand ??= new AsyncCommandWithErrorTracking(ToggleLike);
        private ICommand _showLikesCommant;
        public ICommand ShowLikesCommand => _showLikesCommant ??= new AsyncCommandWithErrorTracking(OpenUserLikesModal);
        private ICommand _viewSignUpResultsCommand;
        public ICommand ViewSignUpResultsCommand => _viewSignUpResultsCommand ??= new AsyncCommandWithErrorTracking(ViewSignUpResults);
        private ICommand _openFullScreenCommand;
        public ICommand OpenFullScreenCommand => _openFullScreenCommand ??= new AsyncCommandWithErrorTracking<AttachmentModel>(OpenFullscreenImages);
        private ICommand _postCommentCommand;
        public ICommand PostCommentCommand => _postCommentCommand ??= new AsyncCommandWithErrorTracking<BorderlessEditor>(PostComment);
        private ICommand _postSignUpRequestYesCommand;
        /// <summary>
        /// The three sign-up commands share one can-execute check, so they are disabled together
        /// once the post has expired or is a concept.
        /// </summary>
        public ICommand PostSignUpRequestYesCommand => _postSignUpRequestYesCommand ??= new AsyncCommandWithErrorTracking<TimelineSignUpRequestModel>(PostSignUpRequestYes, PostSignUpRequestCanExecute);
        private ICommand _postSignUpRequestNoCommand;
        public ICommand PostSignUpRequestNoCommand => _postSignUpRequestNoCommand ??= new AsyncCommandWithErrorTracking<TimelineSignUpRequestModel>(PostSignUpRequestNo, PostSignUpRequestCanExecute);
        private ICommand _postSignUpRequestMaybeCommand;
        public ICommand PostSignUpRequestMaybeCommand => _postSignUpRequestMaybeCommand ??= new AsyncCommandWithErrorTracking<TimelineSignUpRequestModel>(PostSignUpRequestMaybe, PostSignUpRequestCanExecute);
        private ICommand _refreshCommand;
        public ICommand RefreshCommand => _refreshCommand ??= new AsyncCommandWithErrorTracking(HandleRefreshCommand);
        private ICommand _editPostCommand;
        public ICommand EditPostCommand => _editPostCommand ??= new AsyncCommandWithErrorTracking(EditPost);
        private ICommand _groupsTappedCommand;
        public ICommand GroupsTappedCommand => _groupsTappedCommand ??= new AsyncCommandWithErrorTracking(GroupsTapped);
        private ICommand _commentCommand;
        /// <summary>
        /// CommentTapped and CancelUpdateCommentCommand are plain synchronous Xamarin commands,
        /// because their handlers only set local state or open an action sheet.
        /// </summary>
        public ICommand CommentTapped => _commentCommand ??= new Command<TimelineCommentModel>(CommentClicked);

        private ICommand _updateCommentCommand;
        public ICommand UpdateCommentCommand => _updateCommentCommand ??= new AsyncCommandWithErrorTracking<TimelineCommentModel>(UpdateComment);
        private ICommand _cancelUpdateCommentCommand;
        public ICommand CancelUpdateCommentCommand => _cancelUpdateCommentCommand ??= new Command<TimelineCommentModel>(CancelUpdateComment);
        #endregion

        #region Variables

        private TimelinePostDetailModel _post;
        public TimelinePostDetailModel Post
        {
            get => _post;
            set => SetProperty(ref _post, value);
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        private string _newComment;
        public string NewComment
        {
            get => _newComment;
            set => SetProperty(ref _newComment, value);
        }

        /// <summary>
        /// Set when loading the post fails and read by PageAppearing. It is a public field, so
        /// setting it raises no change notification.
        /// </summary>
        public bool ShouldGoBack;

        private bool _canEditPost;
        public bool CanEditPost
        {
            get => _canEditPost;
            set => SetProperty(ref _canEditPost, value);
        }

        /// <summary>
        /// True while any comment is in edit mode. CommentClicked checks it so that a second
        /// comment cannot enter editing until UpdateComment or CancelUpdateComment clears it.
        /// </summary>
        private bool _isEditing;

        private readonly ITimelineAppService _timelineAppService;
        private readonly IApplicationContext _applicationContext;
        private readonly IPermissionService _permissionService;
        private readonly ITimelineService _timelineService;
        #endregion

        public PostDetailsViewModel(ITimelineAppService timelineAppService, IPermissionService permissionService, IApplicationContext applicationContext, ITimelineService timelineService)
        {
            _timelineAppService = timelineAppService;
            _permissionService = permissionService;
            _applicationContext = applicationContext;
            _timelineService = timelineService;
        }

        public override Task InitializeAsync(object postIdObject)
        {
            PageAdded();

            return SetBusyAsync(async () =>
            {
                // The unboxing cast requires a boxed long; a boxed int or any other type throws
                // InvalidCastException here.
                var postId = (long)postIdObject;
                await GetPost(postId);

                // Post stays null if the first load failed, because GetPost only assigns it in its
                // success callback.
                if(Post != null)
                {
                    CanEditPost = Post.Editable;
                }
            });
        }

        public Task OpenFullscreenImages(AttachmentModel selectedMedia)
        {
            // Clears the flag on every media attachment first, so that after the next line exactly
            // the tapped one is marked. The full-screen view receives the whole list and can use
            // the flag to pick the image to open.
            Post.MediaPostAttachments.ForEach(ipa => ipa.IsSelectedMedia = false);
            selectedMedia.IsSelectedMedia = true;
            return NavigationService.SetDetailPageAsync(typeof(FullScreenImagesView), Post.MediaPostAttachments);
        }

        private async Task PostComment(BorderlessEditor editor)
        {
            await SetBusyAsync(async () =>
            {
                // An empty or null comment sends nothing, but the editor toggle below still runs.
                if (!string.IsNullOrEmpty(NewComment))
                {
                    var newComment =
                        new CreateCommentDto
                        {
                            Content = NewComment,
                            PostId = Post.Id
                        };

                    await WebRequestExecuter.Execute(
                        () => _timelineAppService.CreateComment(newComment),
                        async result =>
                        {
                            // The server returns the full comment list, so the local list is
                            // replaced as a whole. The new models need their author pictures set
                            // again.
                            Post.PostComments = ObjectMapper.Map<ObservableRangeCollection<TimelineCommentModel>>(result.Comments);
                            SetProfilePicturesForComments();
                            Post.TotalAmountOfComments = result.AmountsOfComments;

                            // The input is cleared only on success, so on failure the typed text
                            // stays in place for another try.
                            NewComment = string.Empty;
                            // Post itself is still the same object, so a change is raised
                            // explicitly to refresh bindings on its nested values.
                            RaisePropertyChanged(() => Post);
                        }, async exception =>
                        {
                            // On failure the whole post is reloaded, so the page shows the
                            // server's current comments.
                            await GetPost(Post.Id);
                        });
                }

                // The editor is disabled and re-enabled inside the busy block, whether or not a
                // comment was sent.
                editor.IsEnabled = false;
                editor.IsEnabled = true;
            });
        }

        private void SetProfilePicturesForComments()
        {
            if (Post.PostComments.Any())
            {
                foreach (var comment in Post.PostComments)
                {
                    // Each comment's image source is built from its AuthorProfilePicture value,
                    // after that value is passed through LocalhostHelper.ChangeLocalHost.
                    comment.AuthorPicture = new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(comment.AuthorProfilePicture));
                }
            }
        }

        private async Task GetPost(long postId)
        {
            // Asks for attachments in the newer format and includes videos. The result is
            // converted by the timeline service, not by the object mapper.
            await WebRequestExecuter.Execute(
                        () => _timelineAppService.GetIndividualPost(new GetIndividualPostInputDto
                        {
                            EntityId = postId,
                            UseNewWayOfGetAttachment = true,
                            IncludeVideos = true
                        }),
                        async result =>
                        {
                            Post = _timelineService.GetTimelinePostDetailModel(result);
                            CanEditPost = Post.Editable;
                            SetProfilePicturesForComments();
                        }, async error =>
                        {
                            // The page is not left here. The flag waits for PageAppearing, which
                            // runs when the bound page appears.
                            ShouldGoBack = true;
                            return;
                        });
        }

        private async Task GetAllComments()
        {
            await WebRequestExecuter.Execute(
                        () => _timelineAppService.GetAllComments(new Abp.Application.Services.Dto.EntityDto<long>(Post.Id)),
                        async result =>
                        {
                            // Only the comment list is replaced; TotalAmountOfComments keeps its
                            // earlier value.
                            Post.PostComments = ObjectMapper.Map<ObservableRangeCollection<TimelineCommentModel>>(result.Comments);
                            SetProfilePicturesForComments();
                        });
        }

        private async Task PostSignUpRequestYes(TimelineSignUpRequestModel newSignUp)
        {
            // A request without an Id is ignored. The Yes, No and Maybe handlers differ only in
            // the Choice value they send.
            if (newSignUp.Id.HasValue)
            {
                var dto = new GetUserToSignUpRequestOutputDto
                {
                    RequestId = newSignUp.Id.Value,
                    Choice = (int)Choice.Accepted
                };

                await UpdateChoice(dto);
            }
        }

        private async Task PostSignUpRequestNo(TimelineSignUpRequestModel newSignUp)
        {
            if (newSignUp.Id.HasValue)
            {
                var dto = new GetUserToSignUpRequestOutputDto
                {
                    RequestId = newSignUp.Id.Value,
                    Choice = (int)Choice.Refused
                };

                await UpdateChoice(dto);
            }
        }

        private async Task PostSignUpRequestMaybe(TimelineSignUpRequestModel newSignUp)
        {
            if (newSignUp.Id.HasValue)
            {
                var dto = new GetUserToSignUpRequestOutputDto
                {
                    RequestId = newSignUp.Id.Value,
                    Choice = (int)Choice.Waiting
                };

                await UpdateChoice(dto);
            }
        }

        private async Task UpdateChoice(GetUserToSignUpRequestOutputDto dto)
        {
            await WebRequestExecuter.Execute(
                        () => _timelineAppService.CreateOrUpdateUserToSignUpRequest(dto),
                        async result =>
                        {
                            // First requires the answered request to be in
                            // Post.PostSignUpRequests, and throws if it is not. The Intermediate
                            // fields are updated in place instead of reloading the post.
                            var signUp = Post.PostSignUpRequests.First(sur => sur.Id == dto.RequestId);
                            signUp.IntermediateChoice = result.Choice;
                            signUp.IntermediateMaximumReachedDuringSignUp = result.MaximumReachedDuringSignUp;
                            signUp.IntermediateSignUpsLeft = result.SignUpsLeft;
                            signUp.IntermediateSignUpsAmount = result.SignUpsAmount;

                            RaisePropertyChanged(() => Post);
                            UserDialogs.Instance.Toast(L.Localize("SignUpSuccessfullyRegistered"));
                        }, null, null, true);
        }

        private async Task OpenAttachment(AttachmentModel attachmentModel)
        {
            try
            {
                var fileManager = DependencyService.Resolve<IFileManager>();

                // If storage-write permission is denied, the method does nothing and shows no
                // message.
                var result = await _permissionService.GetDevicePermissions(PermissionEnum.StorageWrite);
                string FolderName = fileManager.DownloadLocation();
                
                if (result)
                {
                    using WebClient webClient = new System.Net.WebClient();
                    var bytes = await webClient.DownloadDataTaskAsync(attachmentModel.DownloadUrl);

                    IFolder rootFolder = PCLStorage.FileSystem.Current.LocalStorage;
                    IFolder appFolder = await rootFolder.CreateFolderAsync(FolderName, CreationCollisionOption.OpenIfExists);

                    // The saved name is the attachment's Description plus the extension taken from
                    // its Filename. For example, Description "Minutes" and Filename "m.pdf" give
                    // "Minutes.pdf".
                    string fileExtention = System.IO.Path.GetExtension(attachmentModel.Filename);
                    string localFileName = GetLocalAttachmentFileName(attachmentModel.Description + fileExtention);
                    // ReplaceExisting overwrites an earlier download that has the same cleaned
                    // name.
                    IFile appFile = await appFolder.CreateFileAsync(localFileName, CreationCollisionOption.ReplaceExisting);

                    using (var fileHandler = await appFile.OpenAsync(FileAccess.ReadAndWrite))
                    {
                        await fileHandler.WriteAsync(bytes, 0, bytes.Length);
                    }

                    fileManager.OpenFile(FolderName, localFileName);
                }
            }
            catch
            {
                await UserDialogs.Instance.AlertAsync(L.Localize("OpenOtherAttachmentError"));
            }
        }

        private static string GetLocalAttachmentFileName(string name)
        {
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            // Path.GetInvalidFileNameChars differs by platform, so both slash kinds are also
            // replaced with '_'. For example, "Q1/Q2 report.pdf" becomes "Q1_Q2 report.pdf", and a
            // null name becomes an empty string.
            var chars = (name ?? string.Empty).Select(c => invalidChars.Contains(c) || c == '/' || c == '\\' ? '_' : c).ToArray();
            var fileName = new string(chars);

            // A name made only of dots, such as "..", would refer to a directory, so its dots
            // become underscores: "..", for example, becomes "__". An empty name is returned
            // unchanged.
            if (fileName.Trim('.').Length == 0)
            {
                fileName = fileName.Replace('.', '_');
            }

            return fileName;
        }

        private Task EditPost()
        {
            // Passes the loaded post model itself to the create view, which opens it for editing.
            return NavigationService.SetDetailPageAsync(typeof(PostCreateView), Post);
        }

        // Used to navigate to another page. Must be consumed from the Page Appearing from the Page the model is being bound to.
        private async Task PageAppearing()
        {
            if (ShouldGoBack)
            {
                // A null result from GoBackAsync is taken to mean there was no page to return to,
                // so the notifications view is opened instead.
                var result = await NavigationService.GoBackAsync();

                if (result == null)
                {
                    await NavigationService.SetDetailPageAsync(typeof(NotificationsView), null, false);
                }
            }
        }

        private Task ToggleLike()
        {
            return WebRequestExecuter.Execute(
                        () => _timelineAppService.ToggleLikePost(new Abp.Application.Services.Dto.EntityDto<long>(Post.Id)),
                        async result =>
                        {
                            // The server's reply holds the new like count. The liked state is then
                            // flipped from IsLiked, not read back from the server.
                            Post.AmountOfLikesModel = result;
                            Post.IsLikedModel = !Post.IsLiked;

                            if (Post.IsLikedModel)
                            {
                                Post.UserToPostLikes.Add(new GetUserToLikeOutputDto
                                {
                                    FullName = _applicationContext.LoginInfo.User.FullName,
                                    ProfilePicture = _applicationContext.LoginInfo.User.ProfilePictureUrl
                                });

                                // The current user is added by full name and picture, and the list
                                // is re-sorted by FullName so the likes modal stays alphabetical.
                                Post.UserToPostLikes = Post.UserToPostLikes.OrderBy(utpl => utpl.FullName).ToList();
                            }
                            else
                            {
                                // Removal matches entries on the current user's full name.
                                Post.UserToPostLikes.RemoveAll(utpl => utpl.FullName == _applicationContext.LoginInfo.User.FullName);
                            }
                        });
        }
        private Task GroupsTapped()
        {
            // Group names are sorted and joined. For example, groups "Sales" and "Admin" show as
            // "Admin, Sales".
            var result = string.Join(", ", Post.PostToGroups.OrderBy(ptg => ptg.GroupName).Select(ptg => ptg.GroupName));

            return UserDialogs.Instance.AlertAsync(result);
        }

        private void CommentClicked(TimelineCommentModel comment)
        {
            // The menu opens only for editable comments and only while no other comment is being
            // edited.
            if (comment.Editable && !_isEditing)
            {
                UserDialogs.Instance.ActionSheet(new ActionSheetConfig
                {
                    Options =
                {
                    new ActionSheetOption(L.Localize("Edit"), () =>
                    {
                        // The text before editing is kept so that UpdateComment can detect changes
                        // and CancelUpdateComment can restore it.
                        comment.BeforeEditContent = comment.TextContent;
                        comment.IsEditingComment = true;
                        _isEditing = true;
                    }),
                    new ActionSheetOption(L.Localize("Delete"), () =>  DeleteComment(comment).SafeFireAndForgetWithErrorTracking()),
                },
                    Cancel = new ActionSheetOption(L.Localize("Cancel"))
                });
            }
        }

        private async Task DeleteComment(TimelineCommentModel comment)
        {
            // Nothing is sent unless the user confirms the dialog.
            var accepted = await UserDialogs.Instance.ConfirmAsync(L.Localize("ConfirmRemoveComment"), L.Localize("AreYouSure"), L.Localize("Ok"), L.Localize("Cancel"));

            if (accepted)
            {
                await WebRequestExecuter.Execute(
                    async () => { 
                        await _timelineAppService.RemoveComment(new Abp.Application.Services.Dto.EntityDto<long>(comment.Id)); 
                    }, 
                    async () => { 
                        // After the removal succeeds, the whole comment list is reloaded from the
                        // server instead of removing the item locally.
                        await GetAllComments(); 
                        UserDialogs.Instance.Toast(L.Localize("CommentDeleted")); 
                    }, null, null, true);
            }
        }

        private async Task UpdateComment(TimelineCommentModel comment)
        {
            // Unchanged text skips the server call entirely.
            if (comment.TextContent != comment.BeforeEditContent)
            {
                await WebRequestExecuter.Execute(
                async () => {
                    await _timelineAppService.UpdateComment(
                        new UpdateCommentDto { Id = comment.Id, Content = comment.TextContent });
                },
                async () => {
                    await GetAllComments();
                    UserDialogs.Instance.Toast(L.Localize("CommentUpdated"));
                }, null, null, true);
            }

            // Edit mode is closed and the editing lock is released once the call above returns,
            // whether or not a request was sent.
            comment.IsEditingComment = false;
            _isEditing = false;
        }

        private void CancelUpdateComment(TimelineCommentModel comment)
        {
            comment.IsEditingComment = false;
            // Restores the text saved when editing began, undoing any changes typed in the editor.
            comment.TextContent = comment.BeforeEditContent;
            _isEditing = false;
        }

        private Task OpenUserLikesModal()
        {
            // The modal receives the post's current like list, including local changes made by
            // ToggleLike.
            return ModalService.ShowModalAsync<LikesFromUsersModalView>(Post.UserToPostLikes);
        }

        private Task ViewSignUpResults()
        {
            return ModalService.ShowModalAsync<SignUpResultsView>(Post.Id);
        }

        private async Task HandleRefreshCommand()
        {
            IsRefreshing = true;

            // A post id of 0 skips both reloads, but the refresh indicator is still turned off
            // below.
            if (Post.Id != 0)
            {
                await GetPost(Post.Id);
                // The comments are fetched again after the post reload, and replace the comment
                // list that GetPost just set.
                await GetAllComments();
            }

            IsRefreshing = false;
        }

        private bool PostSignUpRequestCanExecute(object arg)
        {
            // The argument is ignored; only the post's expiry and concept state decide whether
            // sign-up answers are allowed.
            return !Post.ExpirationDateExpired && !Post.IsConcept;
        }
    }
}
