/*
 * Drives the screen for writing a new timeline post, or for editing an existing post or draft.
 * InitializeAsync reads the tenant upload limits and subscribes to messaging-center events. It
 * then loads the groups the user may post to and the tenant feature metadata, and, when a post is
 * passed in, copies that post into the bound properties. Group choices, sign-up requests and
 * picked media come back from modals and pickers through the messaging-center handlers, which
 * update the shared collections and the flags derived from them. Publishing or saving a draft
 * gathers that state in GetPostInputDto, validates it, sends it to the timeline service and then
 * opens the timeline; PageRemoved drops the subscriptions again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Abp.Timing;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using MvvmHelpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using Ralvavik.Belnetix.Services;
using Ralvavik.Belnetix.Services.Mixpanel;
using Ralvavik.Belnetix.Services.Permission;
using Ralvavik.Belnetix.Timeline;
using Ralvavik.Belnetix.Timeline.Dto;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Timeline;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralvavik.Belnetix.ViewModels.Timeline
{
    /// <summary>
    /// View model for one post being composed. IsEdit tells whether an existing post was passed in,
    /// and IsConcept tells whether the post is, or is being saved as, a draft. Together they decide
    /// which controls are shown and which fields are sent.
    /// </summary>
    public class PostCreateViewModel : XamarinViewModel
    {
        #region fields

        /// <summary>
        /// Every group the user may post to, with a locally built "all groups" entry first. The
        /// IsSelected flag on these items mirrors the current selection.
        /// </summary>
        private ObservableRangeCollection<TimelineGroupModel> _groups = new ObservableRangeCollection<TimelineGroupModel>();
        /// <summary>
        /// The chosen subset of Groups. The selection handler replaces this collection as a whole
        /// instead of editing it, so that the property setter raises its dependent notifications.
        /// </summary>
        private ObservableRangeCollection<TimelineGroupModel> _selectedGroups = new ObservableRangeCollection<TimelineGroupModel>();
        /// <summary>
        /// Sign-up requests attached to the post. An edited request replaces the entry at its
        /// stamped Index, and a new request is appended.
        /// </summary>
        private ObservableRangeCollection<TimelineCreateOrEditSignUpRequestModel> _signUpRequests = new ObservableRangeCollection<TimelineCreateOrEditSignUpRequestModel>();
        /// <summary>
        /// Images and videos only. The video byte counter and the privacy objection check look at
        /// this list and never at OtherAttachments.
        /// </summary>
        private ObservableRangeCollection<AttachmentModel> _mediaAttachments = new ObservableRangeCollection<AttachmentModel>();
        /// <summary>
        /// Plain files picked through OpenSelectFiles or loaded from an edited post. Each one takes
        /// a 50-unit row in the attachment list height.
        /// </summary>
        private ObservableRangeCollection<AttachmentModel> _otherAttachments = new ObservableRangeCollection<AttachmentModel>();

        private ICommand _openSelectionModalCommand;
        private ICommand _openSignUpListModalCommand;
        private ICommand _removeGroupCommand;
        private ICommand _publishPostOrConceptPostCommand;
        private ICommand _savePostAsConceptCommand;
        private ICommand _tapPrivacyCommand;
        private ICommand _deletePostCommand;
        private ICommand _addMediaCommand;
        private ICommand _addAttachmentCommand;
        private ICommand _signUpRequestEditCommand;
        private ICommand _removeMediaCommand;
        private ICommand _removeOtherAttachmentCommand;
        private ICommand _urgentPostFeatureNotEnabledCommand;

        /// <summary>
        /// Set to false while a modal, picker or camera opened from this screen is active, and set
        /// back to true once that flow finishes.
        /// </summary>
        private bool _disposePage;
        /// <summary>
        /// Backing field for GroupHasObjections, which is recomputed through GetGroupHasObjections
        /// whenever the selected groups or the media change.
        /// </summary>
        private bool _groupHasObjections;

        //Profile
        private DataUrlImageSource _profilePicture;
        private string _name;
        private bool _showDisplayOnWebsiteCheckbox;

        /// <summary>
        /// Copied from the tenant metadata. It decides whether AddMedia offers the option to select
        /// videos.
        /// </summary>
        private bool _videoFeatureIsEnabled;

        //Date
        private TimeSpan? _expirationTime;
        private DateTime? _expirationDate;
        private bool _expirationDateInThePast;

        /// <summary>
        /// Detached copy of the post being edited, made by CreateCopy. Its Id is sent on update and
        /// used by DeletePost, and its collections are bound directly to the screen.
        /// </summary>
        private TimelinePostDetailModel _post;
        private bool _isEdit;
        private bool _isConcept;
        /// <summary>
        /// Copied from the tenant metadata. It is one of the three conditions in
        /// GetGroupHasObjections.
        /// </summary>
        private bool _hasPrivacyFeature;
        private string _postTitle;
        private bool _alertMessageToggle;

        private bool _isPostedOnWebsiteToggle;

        private bool _signUpRequestFeatureEnabled;
        private bool _conceptPostFeatureEnabled;
        private bool _urgentPostFeatureEnabled;
        /// <summary>
        /// Raw tenant setting text, in megabytes. It is also inserted unchanged into the over-limit
        /// alert messages.
        /// </summary>
        private string _imageUploadLimitString;
        private string _videoUploadLimitString;
        private string _fileUploadLimitString;
        /// <summary>
        /// The matching limit converted to bytes in InitializeAsync. It is compared with the byte
        /// length of each file before upload.
        /// </summary>
        private int _imageUploadLimit;
        private int _videoUploadLimit;
        private int _fileUploadLimit;

        /// <summary>
        /// Starts as true, is overwritten by the tenant's default in GetMetaData, and in edit mode
        /// is then overwritten again by the post's own value.
        /// </summary>
        private bool _commentsEnabled = true;
        private string _editorContent = "";

        //Dependencies
        private readonly ITimelineAppService _timelineAppService;
        private readonly IPermissionService _permissionService;
        private readonly IApplicationContext _applicationContext;
        private readonly IMixpanelService _mixpanelService;

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on its first read and cached in its field, so every binding gets
        /// the same instance.
        /// </summary>
        public ICommand OpenSelectionModalCommand => _openSelectionModalCommand ??= new AsyncHttpRequestCommand(OpenSelectionModal);

        public ICommand OpenSignUpListModalCommand => _openSignUpListModalCommand ??= new AsyncCommandWithErrorTracking(OpenSignUpListModal);

        public ICommand RemoveGroupCommand => _removeGroupCommand ??= new Command<TimelineGroupModel>(RemoveGroup);

        public ICommand PublishPostOrConceptPostCommand => _publishPostOrConceptPostCommand ??= new AsyncCommandWithErrorTracking(PublishPostOrConceptPost);

        public ICommand SavePostAsConceptCommand => _savePostAsConceptCommand ??= new AsyncCommandWithErrorTracking(SavePostAsConcept);

        public ICommand TapPrivacyCommand => _tapPrivacyCommand ??= new AsyncHttpRequestCommand(OpenPrivacyModal);

        public ICommand DeletePostCommand => _deletePostCommand ??= new AsyncHttpRequestCommand(DeletePost);

        public ICommand AddMediaCommand => _addMediaCommand ??= new Command(AddMedia);

        public ICommand AddAttachmentCommand => _addAttachmentCommand ??= new AsyncHttpRequestCommand(OpenSelectFiles);

        public ICommand SignUpRequestEditCommand => _signUpRequestEditCommand ??= new AsyncCommandWithErrorTracking<TimelineCreateOrEditSignUpRequestModel>(SignUpRequestEdit);

        public ICommand RemoveMediaCommand => _removeMediaCommand ??= new Command<AttachmentModel>(RemoveMedia);

        public ICommand RemoveOtherAttachmentCommand => _removeOtherAttachmentCommand ??= new Command<AttachmentModel>(RemoveOtherAttachment);

        public ICommand UrgentPostFeatureNotEnabledCommand => _urgentPostFeatureNotEnabledCommand ??= new Command(UrgentPostFeatureNotEnabled);

        #endregion

        #region Binding properties

        /// <summary>
        /// Computed on each read. The setter and the upload and remove methods raise its change
        /// notification by hand, because Add and Remove on the collection do not.
        /// </summary>
        public bool HasMediaAttachments => MediaAttachments.Count > 0;

        public bool HasOtherAttachments => OtherAttachments.Count > 0;

        /// <summary>
        /// Row height is 40 when any group is selected, otherwise 0. It is refreshed when the
        /// selected groups or GroupHasObjections change.
        /// </summary>
        public int GroupsHeight => HasSelectedGroups ? 40 : 0;

        public bool GroupHasObjections
        {
            get => _groupHasObjections;
            set => SetProperty(ref _groupHasObjections, value, () => { RaisePropertyChanged(() => GroupsHeight); });
        }

        public ObservableRangeCollection<TimelineGroupModel> Groups
        {
            get => _groups;
            set => SetProperty(ref _groups, value);
        }

        /// <summary>
        /// True when at least one group is chosen. GroupsHeight depends on it.
        /// </summary>
        public bool HasSelectedGroups => SelectedGroups.Any();

        public ObservableRangeCollection<TimelineGroupModel> SelectedGroups
        {
            get => _selectedGroups;
            // These notifications fire only when the whole collection is replaced. RemoveGroup
            // edits the collection in place, so it raises the same properties itself.
            set => SetProperty(ref _selectedGroups, value, () =>
                                                           {
                                                               RaisePropertyChanged(() => HasSelectedGroups);
                                                               RaisePropertyChanged(() => GroupsHeight);
                                                           });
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

        public bool HasSignUpRequests => SignUpRequests.Any();

        public bool ShowDisplayOnWebsiteCheckbox
        {
            get => _showDisplayOnWebsiteCheckbox;
            set => SetProperty(ref _showDisplayOnWebsiteCheckbox, value);
        }

        public ObservableRangeCollection<TimelineCreateOrEditSignUpRequestModel> SignUpRequests
        {
            get => _signUpRequests;
            // As with the other collections, in-place changes do not reach this callback, so the
            // sign-up handlers raise HasSignUpRequests after each Add, replace or Remove.
            set => SetProperty(ref _signUpRequests, value, () => { RaisePropertyChanged(() => HasSignUpRequests); });
        }

        public ObservableRangeCollection<AttachmentModel> MediaAttachments
        {
            get => _mediaAttachments;
            // HasVideos must be refreshed here as well, because it scans this collection for video
            // items.
            set => SetProperty(ref _mediaAttachments, value, () =>
                                                             {
                                                                 RaisePropertyChanged(() => HasMediaAttachments);
                                                                 RaisePropertyChanged(() => HasVideos);
                                                             });
        }

        public ObservableRangeCollection<AttachmentModel> OtherAttachments
        {
            get => _otherAttachments;
            // GetOtherAttachmentHeight is derived from the item count, so it has to be re-raised
            // whenever the list is replaced.
            set => SetProperty(ref _otherAttachments, value, () =>
                                                             {
                                                                 RaisePropertyChanged(() => HasOtherAttachments);
                                                                 RaisePropertyChanged(() => GetOtherAttachmentHeight);
                                                             });
        }

        public TimeSpan? ExpirationTime
        {
            // The first read defaults to 20:00. The setter below combines this time with
            // ExpirationDate.
            get => _expirationTime ??= new TimeSpan(20, 0, 0);
            set => SetProperty(ref _expirationTime, value, () => {
                // The local date parts of ExpirationDate and the hours, minutes and seconds of
                // ExpirationTime are joined into one local DateTime and then converted to UTC. For
                // example, a date picked for the 10th of a month and 20:00 give that day at 20:00
                // local time, expressed in UTC. The result is then compared with MinDate to flag
                // an expiry that has already passed.
                ExpirationDateTime = new DateTime(ExpirationDate.Value.Year, ExpirationDate.Value.Month, ExpirationDate.Value.Day, ExpirationTime.Value.Hours, ExpirationTime.Value.Minutes, ExpirationTime.Value.Seconds).ToUniversalTime();
                ExpirationDateInThePast = MinDate > ExpirationDateTime;
            });
        }
        public DateTime MinDate => Clock.Now;

        public DateTime? ExpirationDate
        {
            // The first read defaults to seven days from now. Only its year, month and day are
            // used when the full expiry moment is built.
            get => _expirationDate ??= DateTime.Now.AddDays(7);
            set => SetProperty(ref _expirationDate, value, () => {
                // Same combination as in the ExpirationTime setter, so changing either picker
                // gives the same result.
                ExpirationDateTime = new DateTime(ExpirationDate.Value.Year, ExpirationDate.Value.Month, ExpirationDate.Value.Day, ExpirationTime.Value.Hours, ExpirationTime.Value.Minutes, ExpirationTime.Value.Seconds).ToUniversalTime();
                ExpirationDateInThePast = MinDate > ExpirationDateTime;
            });
        }
        /// <summary>
        /// Written only by the ExpirationTime and ExpirationDate setters. GetPostInputDto sends it
        /// as the post's ExpirationDate.
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }


        public bool ExpirationDateInThePast
        {
            get => _expirationDateInThePast;
            set => SetProperty(ref _expirationDateInThePast, value);
        }

        /// <summary>
        /// The heading switches between the edit and the new-message texts, based on whether a post
        /// was passed to InitializeAsync.
        /// </summary>
        public string Title => IsEdit ? L.Localize("EditMessage") : L.Localize("NewMessage");

        public bool IsEdit
        {
            get => _isEdit;
            // The three dependent visibility flags are re-raised because each of them combines
            // IsEdit with IsConcept.
            set => SetProperty(ref _isEdit, value, () =>
                                                   {
                                                       RaisePropertyChanged(() => UrgentPostSwitchActive);
                                                       RaisePropertyChanged(() => ShowGroupSelectionFrame);
                                                       RaisePropertyChanged(() => ShowSaveAsConceptButton);
                                                   });
        }

        public bool IsConcept
        {
            get => _isConcept;
            set => SetProperty(ref _isConcept, value, () =>
                                                   {
                                                       RaisePropertyChanged(() => UrgentPostSwitchActive);
                                                       RaisePropertyChanged(() => ShowGroupSelectionFrame);
                                                       RaisePropertyChanged(() => ShowSaveAsConceptButton);
                                                   });
        }

        /// <summary>
        /// Shown for new posts and for drafts. When a published post is edited, the frame is hidden
        /// and GetPostInputDto sends no group ids.
        /// </summary>
        public bool ShowGroupSelectionFrame => !IsEdit || IsConcept;

        /// <summary>
        /// Requires the tenant's draft feature, and applies only to new posts or drafts being
        /// edited.
        /// </summary>
        public bool ShowSaveAsConceptButton => _conceptPostFeatureEnabled && (!IsEdit || IsConcept);

        public bool CommentsEnabled
        {
            get => _commentsEnabled;
            set => SetProperty(ref _commentsEnabled, value);
        }

        /// <summary>
        /// Each row takes 50 units. For example, three attachments give 150 and an empty list gives
        /// 0.
        /// </summary>
        public double GetOtherAttachmentHeight => OtherAttachments.Count * 50;

        public string PostTitle
        {
            get => _postTitle;
            set => SetProperty(ref _postTitle, value);
        }

        public bool AlertMessageToggle
        {
            get => _alertMessageToggle;
            set => SetProperty(ref _alertMessageToggle, value);
        }

        public bool IsPostedOnWebsiteToggle
        {
            get => _isPostedOnWebsiteToggle;
            set => SetProperty(ref _isPostedOnWebsiteToggle, value);
        }

        public string EditorContent
        {
            get => _editorContent;
            set => SetProperty(ref _editorContent, value);
        }

        /// <summary>
        /// Requires the urgent-post feature from the metadata and, like the draft button, applies
        /// only to new posts or drafts.
        /// </summary>
        public bool UrgentPostSwitchActive => _urgentPostFeatureEnabled && (!IsEdit || IsConcept);

        #endregion

        #region Video support
        /// <summary>
        /// Weekly video byte allowance from the tenant metadata. It is the divisor in
        /// PercentageLimitVideo.
        /// </summary>
        private int _maxVideoBytes { get; set; }

        /// <summary>
        /// Video bytes used this week. It starts from the metadata value, grows in UploadMedia and
        /// shrinks in RemoveMedia.
        /// </summary>
        private int _currentVideoBytes { get; set; }

        public bool HasVideos => MediaAttachments.Any(ma => ma.IsVideo);

        /// <summary>
        /// Share of the weekly allowance, rounded to a whole percent. For example, 30 MB used of
        /// 100 MB gives 30.
        /// </summary>
        public double PercentageLimitVideo => Math.Round((double) _currentVideoBytes / _maxVideoBytes * 100);

        public string PercentageLimitVideoText => L.Localize("PercentageLimitVideoMBText", PercentageLimitVideo);

        public string PercentageLimitVideoWarning => L.Localize("PercentageLimitVideoMBWarning", PercentageLimitVideo);

        /// <summary>
        /// Only strictly more than 100 percent counts as over the limit, so exactly 100 still
        /// allows saving.
        /// </summary>
        public bool VideoLimitReached => PercentageLimitVideo > 100;
        #endregion
        
        public PostCreateViewModel(
            ITimelineAppService timelineAppService,
            IPermissionService permissionService,
            IApplicationContext applicationContext,
            IMixpanelService mixpanelService
        )
        {
            _timelineAppService = timelineAppService;
            _permissionService = permissionService;
            _applicationContext = applicationContext;
            _mixpanelService = mixpanelService;
        }

        /// <summary>
        /// Registers the handlers through which the file pickers, the group selection modal and the
        /// sign-up request modal report back to this view model. PageAdded calls it, and
        /// DeleteTimelinePostSubscribes removes the same keys.
        /// </summary>
        private void SetTimelinePostSubscribes()
        {
            MessagingCenter.Instance.SubscribeSafe<App>(this, MessagingCenterKeys.FileSelectionStarted, sender =>
                                                                                                        {
                                                                                                            // A file selection has started elsewhere, so the
                                                                                                            // screen is marked busy and a loading dialog is
                                                                                                            // shown. UpdateMedia hides that dialog when the
                                                                                                            // files arrive.
                                                                                                            IsBusy = true;
                                                                                                            UserDialogs.Instance.ShowLoading(L.Localize("LoadWithThreeDot"));
                                                                                                        });

            MessagingCenter.Instance.SubscribeSafe<App>(this, MessagingCenterKeys.FileSelectionEnded, sender => { IsBusy = false; });

            // The received files are uploaded without awaiting, so the messaging callback returns
            // at once and the upload continues on its own.
            MessagingCenter.Instance.SubscribeSafe<App, List<UploadAttachmentModel>>(this, MessagingCenterKeys.SelectedFilesFromIntentForTimeline, (sender, files) => { UpdateMedia(files).SafeFireAndForget(); });

            MessagingCenter.Instance.SubscribeSafe<SelectionModalViewModel, SelectionModalOutputDto>(this, MessagingCenterKeys.SelectionChanged, (sender, args) =>
                                                                                                                                                 {
                                                                                                                                                     // The selection modal is shared by several screens,
                                                                                                                                                     // so only results whose SubscriberViewModel is this
                                                                                                                                                     // type are applied here.
                                                                                                                                                     if (args.SubscriberViewModel == GetType())
                                                                                                                                                     {
                                                                                                                                                         // All current marks are cleared first, so that
                                                                                                                                                         // groups left out of the new result end up
                                                                                                                                                         // unselected rather than keeping an old mark.
                                                                                                                                                         var selectedGroupDehighlighted = Groups.Where(g => g.IsSelected).ToList();
                                                                                                                                                         foreach (var group in selectedGroupDehighlighted) group.IsSelected = false;

                                                                                                                                                         var selectedGroupHighlighted = Groups.Where(g => args.ItemIdsList.Contains(g.Id)).ToList();
                                                                                                                                                         foreach (var group in selectedGroupHighlighted) group.IsSelected = true;

                                                                                                                                                         // A new collection is assigned so that the
                                                                                                                                                         // SelectedGroups setter raises HasSelectedGroups and
                                                                                                                                                         // GroupsHeight.
                                                                                                                                                         SelectedGroups = new ObservableRangeCollection<TimelineGroupModel>(Groups.Where(g => g.IsSelected).ToList());
                                                                                                                                                         GroupHasObjections = GetGroupHasObjections();
                                                                                                                                                     }
                                                                                                                                                 });


            MessagingCenter.Instance.SubscribeSafe<CreateOrUpdateSignUpRequestViewModel, TimelineCreateOrEditSignUpRequestModel>(this, MessagingCenterKeys.SaveSignUpRequest, (sender, args) =>
                                                                                                                                  {
                                                                                                                                      // A request without an Index comes from
                                                                                                                                      // OpenSignUpListModal and is appended. A request
                                                                                                                                      // with an Index was stamped by SignUpRequestEdit and
                                                                                                                                      // replaces the entry at that position.
                                                                                                                                      if (!args.Index.HasValue)
                                                                                                                                      {
                                                                                                                                          SignUpRequests.Add(args);
                                                                                                                                      }
                                                                                                                                      else
                                                                                                                                      {
                                                                                                                                          SignUpRequests[args.Index.Value] = args;
                                                                                                                                      }

                                                                                                                                      RaisePropertyChanged(() => HasSignUpRequests);
                                                                                                                                  });

            MessagingCenter.Instance.SubscribeSafe<CreateOrUpdateSignUpRequestViewModel, TimelineCreateOrEditSignUpRequestModel>(this, MessagingCenterKeys.DeleteSignUpRequest, (sender, args) =>
                                                                                                                                  {
                                                                                                                                      // The Index stamped by SignUpRequestEdit is the item's
                                                                                                                                      // current position, as in the save handler. Other items
                                                                                                                                      // may still carry an older Index.
                                                                                                                                      var tappedItem = SignUpRequests[args.Index.Value];
                                                                                                                                      SignUpRequests.Remove(tappedItem);
                                                                                                                                      RaisePropertyChanged(() => HasSignUpRequests);
                                                                                                                                  }
            );
        }

        /// <summary>
        /// Removes every key registered in SetTimelinePostSubscribes, using the same sender and
        /// argument types, which MessagingCenter needs in order to match each subscription.
        /// </summary>
        private void DeleteTimelinePostSubscribes()
        {
            MessagingCenter.Instance.Unsubscribe<App>(this, MessagingCenterKeys.FileSelectionStarted);
            MessagingCenter.Instance.Unsubscribe<App>(this, MessagingCenterKeys.FileSelectionEnded);
            MessagingCenter.Instance.Unsubscribe<App, List<UploadAttachmentModel>>(this, MessagingCenterKeys.SelectedFilesFromIntentForTimeline);
            MessagingCenter.Instance.Unsubscribe<SelectionModalViewModel, SelectionModalOutputDto>(this, MessagingCenterKeys.SelectionChanged);
            MessagingCenter.Instance.Unsubscribe<CreateOrUpdateSignUpRequestViewModel, TimelineCreateOrEditSignUpRequestModel>(this, MessagingCenterKeys.DeleteSignUpRequest);
            MessagingCenter.Instance.Unsubscribe<CreateOrUpdateSignUpRequestViewModel, TimelineCreateOrEditSignUpRequestModel>(this, MessagingCenterKeys.SaveSignUpRequest);
        }

        /// <summary>
        /// Runs once when the screen opens. A null argument means a new post and any other value
        /// means an edit. The limits and subscriptions are set up first, and then the network loads
        /// and the edit copy run under the busy indicator.
        /// </summary>
        public override Task InitializeAsync(object newOrUpdatePost)
        {
            // TryGetValue leaves the string null when a setting is missing. The parsing below
            // treats that case as 0.
            _applicationContext.Configuration.Setting.Values.TryGetValue("App.TenantManagement.ImageUploadLimit", out _imageUploadLimitString);
            _applicationContext.Configuration.Setting.Values.TryGetValue("App.TenantManagement.VideoUploadLimit", out _videoUploadLimitString);
            _applicationContext.Configuration.Setting.Values.TryGetValue("App.TenantManagement.FileUploadLimit", out _fileUploadLimitString);

            // Megabytes are converted to bytes. For example, "5" becomes 5 × 1024 × 1024 =
            // 5,242,880. A missing setting gives a limit of 0, so any file with content is
            // rejected. int.Parse throws on text that is not a number, and values above 2047 do
            // not fit in an int once multiplied.
            _fileUploadLimit = int.Parse(_fileUploadLimitString ?? "0") * 1024 * 1024;
            _imageUploadLimit = int.Parse(_imageUploadLimitString ?? "0") * 1024 * 1024;
            _videoUploadLimit = int.Parse(_videoUploadLimitString ?? "0") * 1024 * 1024;

            // Called before any loading so that the messaging-center handlers are already in place
            // when modals or pickers report back.
            PageAdded();

            ProfilePicture = new DataUrlImageSource(_applicationContext.LoginInfo.User.ProfilePictureUrl.ChangeLocalHost());
            Name = _applicationContext.LoginInfo.User.FullName;

            return SetBusyAsync(async () =>
                                {
                                    IsEdit = newOrUpdatePost != null;
                                    // The order matters. Groups must be filled before the edit
                                    // branch can match the post's groups, GetMetaData sets
                                    // _hasPrivacyFeature for GetGroupHasObjections, and the post's
                                    // CommentsEnabled has to overwrite the tenant default that
                                    // GetMetaData writes.
                                    await GetGroups().ConfigureAwait(false);
                                    await GetMetaData().ConfigureAwait(false);
                                    if (IsEdit)
                                    {
                                        _post = (TimelinePostDetailModel)newOrUpdatePost;
                                        // The screen works on a copy, so edits made to the
                                        // collections do not change the collections of the model
                                        // that was passed in.
                                        _post = CreateCopy((TimelinePostDetailModel)newOrUpdatePost);
                                        IsConcept = _post.IsConcept;
                                
                                        // Every group is flagged as part of an edit. RemoveGroup
                                        // then refuses removals unless the post is a draft.
                                        Groups.ForEach(x => {
                                            x.IsEdit = true;
                                            x.IsEditAndIsConcept = _post.IsConcept;
                                        });
                                        // The post's groups are matched to the loaded Groups by
                                        // Id, so a group that is no longer postable is simply left
                                        // out of the selection.
                                        var groupIds = _post.PostToGroups.Select(ptg => ptg.Id);
                                        var selectedGroups = Groups.Where(g => groupIds.Contains(g.Id)).ToList();
                                        SelectedGroups = new ObservableRangeCollection<TimelineGroupModel>(selectedGroups);

                                        PostTitle = _post.Title;
                                        AlertMessageToggle = _post.IsUrgent;
                                        IsPostedOnWebsiteToggle = _post.ShowOnIntegratedWebsite;
                                        EditorContent = _post.Content;
                                        // The copy's collections are bound directly, so media
                                        // added or removed on screen changes the copy and the
                                        // values sent on save.
                                        MediaAttachments = _post.MediaPostAttachments;
                                        OtherAttachments = _post.OtherPostAttachments;
                                        CommentsEnabled = _post.CommentsEnabled;

                                        // Each stored sign-up request is rebuilt as an editable
                                        // model without an Index. SignUpRequestEdit stamps the
                                        // Index when one is opened.
                                        foreach (var signUpRequest in _post.PostSignUpRequests)
                                        {
                                            SignUpRequests.Add(new TimelineCreateOrEditSignUpRequestModel
                                            {
                                                Id = signUpRequest.Id,
                                                Request = signUpRequest.Request,
                                                MaximumSignUps = signUpRequest.MaximumSignUps,
                                                Share = signUpRequest.Share
                                            });
                                        }

                                        if (SignUpRequests.Count > 0)
                                        {
                                            RaisePropertyChanged(() => HasSignUpRequests);
                                        }
                                        // Requires the post to have an expiration date. Date and
                                        // time are set separately, each setter recomputes
                                        // ExpirationDateTime, and after the second assignment it
                                        // holds the post's expiry converted back to UTC.
                                        ExpirationDate = _post.ExpirationDate.Value.ToLocalTime().Date;
                                        ExpirationTime = _post.ExpirationDate.Value.ToLocalTime().TimeOfDay;
                                        GroupHasObjections = GetGroupHasObjections();
                                    }
                                });
        }

        /// <summary>
        /// Unsubscribes when the page leaves the navigation stack, so that closed screens stop
        /// receiving selection and file messages.
        /// </summary>
        public override void PageRemoved()
        {
            DeleteTimelinePostSubscribes();
        }

        /// <summary>
        /// Registers this view model with the navigation service and subscribes to the
        /// messaging-center events. InitializeAsync calls it before loading data.
        /// </summary>
        public override void PageAdded()
        {
            base.PageAdded();
            NavigationService.ViewModels.Add(this);
            SetTimelinePostSubscribes();
        }

        /// <summary>
        /// Fetches the groups the user may post to. The "all groups" entry is added before the
        /// mapped results, so it is always first in the list shown.
        /// </summary>
        private Task GetGroups()
        {
            return WebRequestExecuter.Execute(() => _timelineAppService.GetGroupsWithPostPermission(), result =>
                                                                                                       {
                                                                                                           AddAllGroup();
                                                                                                           var postToGroups = ObjectMapper.Map<IList<TimelineGroupModel>>(result);
                                                                                                           Groups.AddRange(postToGroups, NotifyCollectionChangedAction.Add);
                                                                                                           return Task.CompletedTask;
                                                                                                       }, null, null, false);
        }

        /// <summary>
        /// Copies the tenant's feature switches and the weekly video usage into fields. Because
        /// those fields have no setters of their own, the dependent computed properties are
        /// re-raised by hand.
        /// </summary>
        private Task GetMetaData()
        {
            return WebRequestExecuter.Execute(() => _timelineAppService.GetMetaData(), result =>
                                                                                        {
                                                                                            // The website checkbox needs both an integrated
                                                                                            // website and the timeline website integration to be
                                                                                            // enabled.
                                                                                            ShowDisplayOnWebsiteCheckbox = result.TenantHasIntegratedWebsite && result.TimelineWebsiteIntegrationIsEnabled;
                                                                                            _urgentPostFeatureEnabled = result.UrgentPostFeatureEnabled;
                                                                                            RaisePropertyChanged(() => UrgentPostSwitchActive);
                                                                                            _signUpRequestFeatureEnabled = result.SignupRequestFeatureEnabled;

                                                                                            _hasPrivacyFeature = result.PrivacyFeatureIsEnabled;

                                                                                            _videoFeatureIsEnabled = result.VideoForTimelineFeatureIsEnabled;
                                                                                            // Starting usage for the week. Later uploads and
                                                                                            // removals adjust this locally rather than reloading
                                                                                            // it.
                                                                                            _currentVideoBytes = result.CurrentAmountOfVideoBytesThisWeek;
                                                                                            _maxVideoBytes = result.MaxAmountVideoBytesFeature;

                                                                                            CommentsEnabled = result.TimelineReactionsStandardOn;

                                                                                            _conceptPostFeatureEnabled = result.ConceptPostFeatureEnabled;
                                                                                            RaisePropertyChanged(() => ShowSaveAsConceptButton);
                                                                                            RaisePropertyChanged(() => PercentageLimitVideo);
                                                                                            RaisePropertyChanged(() => PercentageLimitVideoText);

                                                            
                                                                                            return Task.CompletedTask;
                                                                                        }, null, null, false
            );
        }

        /// <summary>
        /// Opens the multi-select group modal and waits for it to close. The chosen ids come back
        /// through the SelectionChanged subscription, not through the return value.
        /// </summary>
        private async Task OpenSelectionModal()
        {
            _disposePage = false;
            var selectedGroupIds = SelectedGroups.Select(ptg => ptg.Id).ToList();
            // The modal gets string ids built from the group Ids, which the selection handler
            // compares with group Ids again. IsAllItems marks the "all groups" entry.
            var groupSelectionModalList = Groups.Select(x => new SelectionModalModel
                                                             {
                                                                 DisplayText = x.GroupName,
                                                                 Value = x.Id.ToString(),
                                                                 IsSelected = selectedGroupIds.Contains(x.Id) || x.IsSelected,
                                                                 IsAllItems = x.AllGroups
                                                             }
            ).ToList();

            await ModalService.ShowModalAsync<SelectionModalView>(new SelectionModalInputDto
                                                                  {
                                                                      IsMultiSelect = true,
                                                                      ItemsList = groupSelectionModalList,
                                                                      SubscriberViewModel = GetType()
                                                                  }
            );
            _disposePage = true;
        }

        /// <summary>
        /// Asks the service for the consent overview of the selected groups and shows the privacy
        /// modal with only those groups that have at least one user consent.
        /// </summary>
        private Task OpenPrivacyModal()
        {
            return SetBusyAsync(() =>
                                {
                                    var groupIds = SelectedGroups.Select(sg => new EntityDto<long>
                                                                               {
                                                                                   Id = sg.Id
                                                                               }
                    ).ToList();

                    return WebRequestExecuter.Execute(() => _timelineAppService.SendPrivacyConsentsOverview(groupIds), result =>
                                                                                                                       {
                                                                                                                           _disposePage = false;
                                                                                                                           var results = result.Where(g => g.UserConsents.Count > 0).ToList();
                                                                                                                           // The modal call is not awaited, so _disposePage is
                                                                                                                           // set back to true right after the modal is
                                                                                                                           // requested.
                                                                                                                           ModalService.ShowModalAsync<PrivacyModalView>(results);
                                                                                                                           _disposePage = true;
                                                                                                                           return Task.CompletedTask;
                                                                                                                       }, null, null, true
                    );
                }
            );
        }

        /// <summary>
        /// Turns group models into their Ids for the post DTO's GroupIds.
        /// </summary>
        private static List<long> GroupModelToLong(IEnumerable<TimelineGroupModel> groupModels)
        {
            return groupModels.Select(g => g.Id).ToList();
        }

        /// <summary>
        /// For new posts every group can be removed. In edit mode every group carries IsEdit, so
        /// removal only happens when the post is a draft.
        /// </summary>
        private void RemoveGroup(TimelineGroupModel item)
        {
            if (!item.IsEdit || IsConcept) {
                SelectedGroups.Remove(item);
                // First throws if the item is not in Groups. Selected items always come from
                // Groups, so the lookup finds them.
                Groups.First(g => g.Id == item.Id).IsSelected = false;
                GroupHasObjections = GetGroupHasObjections();
                // The collection was changed in place, so the setter's dependent notifications are
                // raised here by hand.
                RaisePropertyChanged(() => SelectedGroups);
                RaisePropertyChanged(() => HasSelectedGroups);
                RaisePropertyChanged(() => GroupsHeight);
            }
        }

        /// <summary>
        /// Builds the "all groups" entry, flagged with AllGroups and with its Id left at its
        /// default value.
        /// </summary>
        private void AddAllGroup()
        {
            var allGroup = new TimelineGroupModel
                           {
                               GroupName = L.Localize("AllGroups"),
                               AllGroups = true
                           };

            Groups.Add(allGroup);
        }

        /// <summary>
        /// Runs the data-annotation rules on the DTO. On failure it shows the combined message and
        /// returns false, so the callers stop before any request is sent.
        /// </summary>
        private static bool Validate(object input)
        {
            var validationResult = DataAnnotationsValidator.Validate(input);

            if (validationResult.IsValid)
            {
                return true;
            }

            UserDialogHelper.Warn(validationResult.ConsolidatedMessage, LocalizationSource.RemoteTranslation);

            return false;
        }

        /// <summary>
        /// Editing a draft publishes it through UpdateAndPublishConceptPost. Every other case goes
        /// through the shared create-or-update path as a non-draft.
        /// </summary>
        private Task PublishPostOrConceptPost()
        {
            if (IsEdit && IsConcept) {
                return SetBusyAsync(() =>
                {
                    var post = GetPostInputDto();

                    if (!Validate(post))
                        return Task.CompletedTask;

                    return WebRequestExecuter.Execute(() => _timelineAppService.UpdateAndPublishConceptPost(post), () =>
                    {
                        AppCenterLog(post);
                        // Analytics counts are taken from the DTO's attachments by type, and the
                        // group count from the current selection.
                        _mixpanelService.TrackAsync("Timeline message posted", _applicationContext.LoginInfo.User.Id, new
                        {
                            ContentLength = EditorContent.Length,
                            ImageCount = post.Attachments.Count(x => x.FileType == FileType.Image),
                            FileCount = post.Attachments.Count(x => x.FileType == FileType.File),
                            VideoCount = post.Attachments.Count(x => x.FileType == FileType.Video),
                            GroupCount = SelectedGroups.Count,
                            SignUpRequestCount = post.SignUpRequests.Count
                        });
                        // After a successful publish the user is taken to the timeline view.
                        return NavigationService.SetDetailPageAsync(typeof(TimelineView));
                    }, null, null, true);
                }, L.Localize("SendingPost"));
            }
            // A draft save that failed leaves IsConcept set, so it is cleared for publishing.
            IsConcept = false;
            return SavePostAsConceptOrPublishPost();
        }

        /// <summary>
        /// Marks the post as a draft, so GetPostInputDto sends IsConcept as true, then uses the
        /// same path as publishing.
        /// </summary>
        private Task SavePostAsConcept()
        {
            IsConcept = true;
            return SavePostAsConceptOrPublishPost();
        }

        /// <summary>
        /// Shared save path for new posts, drafts and edits of published posts. The IsConcept value
        /// set by the caller decides whether the server stores a draft.
        /// </summary>
        private Task SavePostAsConceptOrPublishPost()
        {
            // When the weekly video allowance is already exceeded, the user is warned and nothing
            // is sent.
            if (VideoLimitReached)
            {
                UserDialogs.Instance.Alert(PercentageLimitVideoWarning);
                return Task.CompletedTask;
            }
            return SetBusyAsync(() =>
                                {
                                    var post = GetPostInputDto();

                                    if (!Validate(post))
                                        return Task.CompletedTask;

                                    return WebRequestExecuter.Execute(() => _timelineAppService.CreateOrUpdatePost(post), result =>
                                                                                                                          {
                                                                                                                              AppCenterLog(post);
                                                                                                                              // Only new posts are reported to the analytics
                                                                                                                              // tracker. Edits are logged to App Center alone.
                                                                                                                              if (!IsEdit) { 
                                                                                                                                  _mixpanelService.TrackAsync("Timeline message posted", _applicationContext.LoginInfo.User.Id, new
                                                                                                                                  {
                                                                                                                                      ContentLength = EditorContent.Length,
                                                                                                                                      ImageCount = post.Attachments.Count(x => x.FileType == FileType.Image),
                                                                                                                                      FileCount = post.Attachments.Count(x => x.FileType == FileType.File),
                                                                                                                                      VideoCount = post.Attachments.Count(x => x.FileType == FileType.Video),
                                                                                                                                      GroupCount = SelectedGroups.Count,
                                                                                                                                      SignUpRequestCount = post.SignUpRequests.Count
                                                                                                                                  });
                                                                                                                              }
                                                                                                                              // A null result from the server leaves the user on
                                                                                                                              // this screen. Any other result navigates to the
                                                                                                                              // timeline.
                                                                                                                              return result == null ? Task.CompletedTask : NavigationService.SetDetailPageAsync(typeof(TimelineView));
                                                                                                                          }, null, null, true
                    );
                }, L.Localize("SendingPost"));
        }

        /// <summary>
        /// Builds the request from the current screen state. Media and other attachments are merged
        /// into one list, and the DTO carries the draft flag and, in edit mode, the post Id.
        /// </summary>
        private CreateOrUpdatePostDto GetPostInputDto()
        {
            var postSignUpRequests = ObjectMapper.Map<IList<SignUpRequestDto>>(SignUpRequests).ToList();

            _disposePage = false;
            var attachments = new List<GetAttachmentOutputDto>();

            // Media entries also carry their Bytes. The other-attachment mapping below copies the
            // same fields except Bytes.
            attachments.AddRange(MediaAttachments.Select(ia => new GetAttachmentOutputDto
                                                                {
                                                                    BinaryObjectId = ia.BinaryObjectId,
                                                                    Description = ia.Description,
                                                                    FileIcon = ia.FileIcon,
                                                                    Filename = ia.Filename,
                                                                    FileType = ia.FileType,
                                                                    Id = ia.Id,
                                                                    Src = ia.Src,
                                                                    Thumb = ia.Thumb,
                                                                    ToAdd = ia.ToAdd,
                                                                    Bytes = ia.Bytes
                                                                }).ToList());

            attachments.AddRange(OtherAttachments.Select(ia => new GetAttachmentOutputDto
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


            var post = new CreateOrUpdatePostDto
                       {
                           Content = EditorContent.ReplaceNewLineWithParagraph(),
                           GroupIds = IsEdit && IsConcept || !IsEdit ? GroupModelToLong(SelectedGroups) : null,
                           Title = PostTitle,
                           IsUrgent = AlertMessageToggle,
                           SignUpRequests = postSignUpRequests,
                           ExpirationDate = ExpirationDateTime,
                           Attachments = attachments,
                           CommentsEnabled = CommentsEnabled,
                           ShowOnIntegratedWebsite = IsPostedOnWebsiteToggle,
                           UseNewWayOfGetAttachment = true,
                           IsConcept = IsConcept
                       };

            if (IsEdit)
            {
                // Present only in edit mode. A new post keeps the DTO's default Id.
                post.Id = _post.Id;
            }

            return post;
        }

        /// <summary>
        /// Sends an App Center event. MediaCount counts every attachment that is not a plain file,
        /// so images and videos are added together.
        /// </summary>
        private void AppCenterLog(CreateOrUpdatePostDto post)
        {
            var props = new Dictionary<string, string>
                        {
                            { "PostId", post.Id.ToString() },
                            { "MediaCount", post.Attachments.Count(a => a.FileType != FileType.File).ToString() },
                            { "FilesCount", post.Attachments.Count(a => a.FileType == FileType.File).ToString() },
                            { "SignupRequestCount", post.SignUpRequests.Count.ToString() }
                        };

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("TimelinePostCreated", props);
        }

        /// <summary>
        /// Asks for confirmation, and on acceptance removes the post by the Id of the edit copy.
        /// The timeline is then opened after the request call returns.
        /// </summary>
        private async Task DeletePost()
        {
            var accepted = await UserDialogs.Instance.ConfirmAsync(L.Localize("ConfirmRemovePost"), L.Localize("AreYouSure"), L.Localize("Ok"), L.Localize("Cancel"));

            if (!accepted)
            {
                return;
            }

            // _post is set only in edit mode, so this path depends on the screen having been
            // opened with an existing post.
            await SetBusyAsync(() => WebRequestExecuter.Execute(() => _timelineAppService.RemovePost(new EntityDto<long>(_post.Id)), null, null, null, true));

            await NavigationService.SetDetailPageAsync(typeof(TimelineView));
        }

        /// <summary>
        /// Opens the sign-up request editor for a new request, or shows an alert when the tenant
        /// lacks the feature.
        /// </summary>
        private async Task OpenSignUpListModal()
        {
            if (!_signUpRequestFeatureEnabled)
            {
                UserDialogs.Instance.Alert(L.Localize("SignupRequestFeatureNotEnabled"));
                return;
            }

            _disposePage = false;
            // The new request starts shared and has no Index, so the save handler appends it
            // instead of replacing an entry.
            var signUpRequest = new TimelineCreateOrEditSignUpRequestModel
                                {
                                    Share = true
                                };

            await ModalService.ShowModalAsync<CreateOrUpdateSignUpRequestView>(signUpRequest);
            _disposePage = true;
        }

        /// <summary>
        /// Opens the editor for an existing request after stamping its current position. The save
        /// and delete handlers use that position to find the entry.
        /// </summary>
        private async Task SignUpRequestEdit(TimelineCreateOrEditSignUpRequestModel item)
        {
            _disposePage = false;
            item.Index = SignUpRequests.IndexOf(item);
            await ModalService.ShowModalAsync<CreateOrUpdateSignUpRequestView>(item);

            _disposePage = true;
        }

        /// <summary>
        /// Shows an action sheet with camera and image options. A video option is added only when
        /// the tenant's video feature is on.
        /// </summary>
        private void AddMedia()
        {
            var actionSheetConfig = new ActionSheetConfig
                                    {
                                        Title = L.Localize("AddMedia"),
                                        Options = new List<ActionSheetOption>
                                                  {
                                                      new ActionSheetOption(L.Localize("TakePhoto"), () => TakePhoto().SafeFireAndForgetWithErrorTracking()),
                                                      new ActionSheetOption(L.Localize("SelectImages"), () => OpenSelectPictures(true).SafeFireAndForgetWithErrorTracking())
                                                  },
                                        Cancel = new ActionSheetOption(L.Localize("Cancel"))
                                    };
            if (_videoFeatureIsEnabled)
            {
                actionSheetConfig.Options.Add(new ActionSheetOption(L.Localize("SelectVideos"), () => OpenSelectPictures(false).SafeFireAndForgetWithErrorTracking()));
            }

            UserDialogs.Instance.ActionSheet(actionSheetConfig);
        }

        /// <summary>
        /// Asks for photo access on iOS and for storage write access on other platforms. When
        /// access is granted, it starts the platform multi-select for either images or videos.
        /// </summary>
        private async Task OpenSelectPictures(bool isImage)
        {
            bool result;
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                result = await _permissionService.GetDevicePermissions(PermissionEnum.Photos);
            }
            else
            {
                result = await _permissionService.GetDevicePermissions(PermissionEnum.StorageWrite);
            }

            if (result)
            {
                var fileManager = DependencyService.Get<IFileManager>();
                _disposePage = false;
                // The image and video choices differ only in the attachment location passed to the
                // file manager.
                fileManager.SelectMultipleMedia(isImage ? AddAttachmentLocationEnum.Timeline : AddAttachmentLocationEnum.TimelineVideos);
            }
        }

        /// <summary>
        /// Lets the user pick one file of an allowed extension, uploads it, and adds it to
        /// OtherAttachments.
        /// </summary>
        private Task OpenSelectFiles()
        {
            var fileManager = DependencyService.Get<IFileManager>();
            _disposePage = false;
            // The same extension list is applied to Android, iOS and UWP.
            var allowedFileExtensions = fileManager.GetAllowedFileExtensions();
            var options = new PickOptions
                          {
                              FileTypes = new FilePickerFileType(
                                                                 new Dictionary<DevicePlatform, IEnumerable<string>>
                                                                 {
                                                                     { DevicePlatform.Android, allowedFileExtensions },
                                                                     { DevicePlatform.iOS, allowedFileExtensions },
                                                                     { DevicePlatform.UWP, allowedFileExtensions }
                                                                 }
                                                                ),
                              PickerTitle = L.Localize("SelectFile")
                          };

            return SetBusyAsync(async () =>
                                {
                                    // PickAsync returns null when the user cancels, and in that
                                    // case nothing is uploaded.
                                    var pickedFile = await FilePicker.PickAsync(options);
                                    if (pickedFile != null)
                                    {
                                        using var stream = await pickedFile.OpenReadAsync();
                                        var attachment = await FileUploadHelper.UploadAsync(stream, pickedFile.FileName);

                                        // A failed upload is reported. The add below depends only
                                        // on a nonzero Id, separately from this Success check.
                                        if (!attachment.Success)
                                            await UserDialogs.Instance.AlertAsync(attachment.Reason);

                                        if (attachment.Id != 0)
                                        {
                                            OtherAttachments.Add(attachment);
                                            RaisePropertyChanged(() => OtherAttachments);
                                            RaisePropertyChanged(() => HasOtherAttachments);
                                            RaisePropertyChanged(() => GetOtherAttachmentHeight);
                                        }
                                    }
                                }, null, () =>
                                         {
                                             // The last callback given to SetBusyAsync restores
                                             // _disposePage once the pick and upload finish.
                                             _disposePage = true;
                                         });
        }

        /// <summary>
        /// Handles files delivered by the selection message. It hides the loading dialog from
        /// FileSelectionStarted, shows a progress dialog, uploads each file within its size limit
        /// one after another, and afterwards shows one alert per limit exceeded.
        /// </summary>
        private async Task UpdateMedia(List<UploadAttachmentModel> files)
        {
            HashSet<string> alerts = new HashSet<string>();
            UserDialogs.Instance.HideLoading();
            using (var progress = UserDialogs.Instance.Progress(L.Localize("UploadProgress"), maskType: MaskType.Black))
            {
                IsBusy = true;
                for (var i = 0; i < files.Count; i++)
                {
                    // Integer percentage before each file. For example, with three files it shows
                    // 0, 33 and 66.
                    progress.PercentComplete = 100 * i / files.Count;
                    var isImage = files.ElementAt(i).Type == FileType.Image;
                    var fileSize = files.ElementAt(i).Bytes.Length;
                    // Only files of type Image are compared with the image limit. Every other type
                    // is compared with the video limit.
                    if ((isImage && fileSize > _imageUploadLimit) || (!isImage && fileSize > _videoUploadLimit)) {
                        string limitString = isImage ? _imageUploadLimitString : _videoUploadLimitString; 
                        // Alerts are collected in a set, so several files over the same limit
                        // produce one message.
                        alerts.Add(L.Localize("AttachmentMaxFileUploadWithoutFileSize", limitString));
                    } else {
                        await UploadMedia(files.ElementAt(i));
                    }
                }
                IsBusy = false;
            }
            foreach (var alert in alerts.Distinct()) {
               UserDialogs.Instance.Alert(alert);
            }
            _disposePage = true;
        }

        /// <summary>
        /// Uploads one file from its in-memory bytes. On success it adds the attachment to
        /// MediaAttachments, and for videos it also adds the file's bytes to the weekly counter.
        /// </summary>
        private async Task UploadMedia(UploadAttachmentModel model)
        {
            var mediaStream = new MemoryStream(model.Bytes);
            try
            {
                // The byte length is read before the upload, so that the same length is added to
                // the weekly counter when the file is a video.
                var videoBytes = mediaStream.Length;
                // Resumes on the calling (UI) thread, since the bound collection changes below.
                var attachment = await FileUploadHelper.UploadAsync(mediaStream, model.FileName);
                // A file the server refused is reported and left out of the post.
                if (!attachment.Success)
                {
                    await UserDialogs.Instance.AlertAsync(attachment.Reason);
                    return;
                }

                if (attachment.IsVideo)
                {
                    // The uploaded video counts toward the weekly allowance at once, so
                    // VideoLimitReached can block saving before the server is asked.
                    _currentVideoBytes += (int)videoBytes;
                    RaisePropertyChanged(() => PercentageLimitVideo);
                    RaisePropertyChanged(() => PercentageLimitVideoText);
                    RaisePropertyChanged(() => PercentageLimitVideoWarning);
                    RaisePropertyChanged(() => VideoLimitReached);
                }
                MediaAttachments.Add(attachment);
                // Media now exist, so the privacy objection flag may turn true if a selected group
                // has objections.
                GroupHasObjections = GetGroupHasObjections();
                RaisePropertyChanged(() => MediaAttachments);
                RaisePropertyChanged(() => HasMediaAttachments);
                RaisePropertyChanged(() => HasVideos);
            }
            finally
            {
                mediaStream?.Dispose();
            }
        }
        /// <summary>
        /// Removes a media item. Items marked AffectsVideoLimit give their bytes back to the weekly
        /// counter.
        /// </summary>
        public void RemoveMedia(AttachmentModel tappedItem)
        {
            if (tappedItem.AffectsVideoLimit)
            {
                _currentVideoBytes -= (int)tappedItem.Bytes;
                RaisePropertyChanged(() => PercentageLimitVideo);
                RaisePropertyChanged(() => PercentageLimitVideoText);
                RaisePropertyChanged(() => PercentageLimitVideoWarning);
            }

            MediaAttachments.Remove(tappedItem);
            RaisePropertyChanged(() => HasVideos);
            // HasMediaAttachments and the objection flag can only change when the last item goes,
            // so they are refreshed only then.
            if (MediaAttachments.Count == 0)
            {
                RaisePropertyChanged(() => HasMediaAttachments);
                GroupHasObjections = GetGroupHasObjections();
            }
        }

        /// <summary>
        /// Removes a plain file and re-raises the list height and the visibility flag, since the
        /// collection changed in place.
        /// </summary>
        public void RemoveOtherAttachment(AttachmentModel tappedItem)
        {
            OtherAttachments.Remove(tappedItem);
            RaisePropertyChanged(() => GetOtherAttachmentHeight);
            RaisePropertyChanged(() => HasOtherAttachments);
        }

        /// <summary>
        /// Copies the fields of a post into new collections. The collections are new instances, but
        /// they hold the same item references as the original. string.Copy throws when Content or
        /// Title is null.
        /// </summary>
        private static TimelinePostDetailModel CreateCopy(TimelinePostDetailModel origin)
        {
            var copy = new TimelinePostDetailModel
                       {
                           Id = origin.Id,
                           CommentsEnabled = origin.CommentsEnabled,
                           Content = string.Copy(origin.Content),
                           PostSignUpRequests = new ObservableRangeCollection<TimelineSignUpRequestModel>(),
                           MediaPostAttachments = new ObservableRangeCollection<AttachmentModel>(),
                           OtherPostAttachments = new ObservableRangeCollection<AttachmentModel>(),
                           Title = string.Copy(origin.Title),
                           IsUrgent = origin.IsUrgent,
                           ShowOnIntegratedWebsite = origin.ShowOnIntegratedWebsite,
                           PostToGroups = new List<GetGroupDto>(),
                           ExpirationDate = origin.ExpirationDate,
                           IsConcept = origin.IsConcept
                       };

            copy.PostSignUpRequests.AddRange(origin.PostSignUpRequests, NotifyCollectionChangedAction.Add);
            copy.MediaPostAttachments.AddRange(origin.MediaPostAttachments, NotifyCollectionChangedAction.Add);
            copy.OtherPostAttachments.AddRange(origin.OtherPostAttachments, NotifyCollectionChangedAction.Add);
            copy.PostToGroups.AddRange(origin.PostToGroups);

            return copy;
        }

        /// <summary>
        /// True only when a selected group has privacy objections, the tenant has the privacy
        /// feature, and the post has media.
        /// </summary>
        private bool GetGroupHasObjections()
        {
            return SelectedGroups.Any(sg => sg.HasPrivacyObjections) && _hasPrivacyFeature && HasMediaAttachments;
        }

        /// <summary>
        /// Bound to taps on the urgent switch. It shows an alert only when the tenant lacks the
        /// urgent-post feature.
        /// </summary>
        private void UrgentPostFeatureNotEnabled() {
            if (!_urgentPostFeatureEnabled)
            {
                UserDialogs.Instance.Alert(L.Localize("UrgentPostFeatureNotEnabled"));
            }
        }

        /// <summary>
        /// Captures one photo with the rear camera, cropped and compressed. If it is within the
        /// image limit, it is uploaded through UploadMedia under a GUID-based .jpeg name.
        /// </summary>
        private async Task TakePhoto()
        {
            var cameraController = new CameraController();
            _disposePage = false;
            // Quality 80 and a maximum side of 700 are passed to the camera plugin, with metadata
            // not saved.
            var photo = await cameraController.TakePhoto(new StoreCameraMediaOptions
                                                         {
                                                             DefaultCamera = CameraDevice.Rear,
                                                             PhotoSize = PhotoSize.MaxWidthHeight,
                                                             AllowCropping = true,
                                                             SaveMetaData = false,
                                                             CompressionQuality = 80,
                                                             MaxWidthHeight = 700
                                                         }
            );
            if (photo != null)
            {
                var filename = Guid.NewGuid().ToString() + ".jpeg";
                // The photo is read from the path the camera returned. The whole file is loaded
                // into memory for the size check and the upload.
                var bytes = File.ReadAllBytes(photo.Path);

                // Same image limit as in UpdateMedia. A limit of 0 from a missing setting rejects
                // every photo.
                if (bytes.Length > _imageUploadLimit)
                {
                    await UserDialogs.Instance.AlertAsync(L.Localize("AttachmentMaxFileUploadWithoutFileSize", _imageUploadLimitString));
                }
                else
                {
                    await SetBusyAsync(async () =>
                                             {
                                                 await UploadMedia(new UploadAttachmentModel
                                                                   {
                                                                       Bytes = bytes,
                                                                       FileName = filename,
                                                                       Type = FileType.Image
                                                                   }
                                                 );
                                             }
                    );
                }

                // The media file returned by the camera is disposed once its bytes have been read.
                photo.Dispose();
            }
            _disposePage = true;
        }
    }
}
