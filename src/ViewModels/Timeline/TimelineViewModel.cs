/*
 * Drives the timeline screen. It loads group metadata and pages of posts from the timeline app
 * service, keeps the group filter, search query and concept-post switch applied to page requests,
 * and manages dismissible group notifications. InitializeAsync subscribes to messages, fetches
 * metadata, then fetches the first page. ItemAppearing pulls further pages, using the oldest
 * loaded post's time as a cursor. Refresh, search, group selection and the concept switch set
 * IsRefreshing so the result replaces the list. The shared flags IsBusy, IsRefreshing and
 * _isSearching gate these loads, and dismissed notifications are saved per user in data storage.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Acr.UserDialogs;
using Newtonsoft.Json;
using FFImageLoading.Forms;
using Mixpanel;
using MvvmHelpers;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.DataStorage;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.FlashMessages.Dto;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.Services.Mixpanel;
using Ralvavik.Belnetix.Services.Modal;
using Ralvavik.Belnetix.Services.Storage;
using Ralvavik.Belnetix.Services.Timeline;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Timeline;
using Ralvavik.Belnetix.Timeline.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.ViewModels.MyGroups;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.MyGroups;
using Ralvavik.Belnetix.Views.Timeline;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using MessagingCenterKeys = Ralvavik.Belnetix.ViewModels.Base.MessagingCenterKeys;
using SelectionModalModel = Ralvavik.Belnetix.Models.Common.SelectionModalModel;

namespace Ralvavik.Belnetix.ViewModels.Timeline
{
    public class TimelineViewModel : XamarinViewModel
    {
        #region Fields & Properties

        /// <summary>
        /// Each command below is created on the first read of its property, and the same instance
        /// is returned afterwards, so every binding shares one command object.
        /// </summary>
        private ICommand _openSelectionModalCommand;
        private ICommand _tapGroupNotificationCommand;
        private ICommand _deleteGroupNotificationCommand;
        private ICommand _showMoreGroupNotificationsCommand;
        private ICommand _imageTappedCommand;
        private ICommand _itemTappedCommand;
        private ICommand _toggleLikeCommand;
        private ICommand _openNotificationsCommand;
        private ICommand _itemAppearingCommand;
        private ICommand _pageAppearingCommand;
        private ICommand _pageDisappearingCommand;
        private ICommand _refreshCommand;
        private ICommand _searchCommand;
        private ICommand _openCreatePostPageCommand;
        private ICommand _showConceptPostsChangedCommand;
        private ICommand _publishConceptPostCommand;
        private ICommand _editConceptPostCommand;
        private ObservableRangeCollection<GroupNotificationModel> _groupNotifications = new ObservableRangeCollection<GroupNotificationModel>();
        private ObservableRangeCollection<TimelinePostForListModel> _posts = new ObservableRangeCollection<TimelinePostForListModel>();
        private ObservableRangeCollection<TimelineGroupModel> _groups = new ObservableRangeCollection<TimelineGroupModel>();
        /// <summary>
        /// Holds the mapped server groups without the added All groups entry; ProcessGroups clears
        /// and refills it together with Groups.
        /// </summary>
        private readonly ObservableRangeCollection<TimelineGroupModel> _groupWithoutAll = new ObservableRangeCollection<TimelineGroupModel>();
        /// <summary>
        /// Starts as an empty model until ProcessGroups assigns the All groups entry.
        /// </summary>
        private TimelineGroupModel _selectedGroupFilter = new TimelineGroupModel();
        /// <summary>
        /// Set when the page initializes or appears; OnDisappearing measures the time spent from
        /// this value.
        /// </summary>
        private DateTime startTime;
        private bool _isRefreshing = false;
        private bool _noPostsFoundAfterSearch = false;
        /// <summary>
        /// True once a page came back shorter than _amountOfItemPerLoad; ItemAppearing requests no
        /// further pages while it is set.
        /// </summary>
        private bool _allItemsAreLoaded = false;
        private bool _canPostOrEdit;
        /// <summary>
        /// Page size for every post request, and also the threshold ProcessTimelinePosts uses to
        /// decide that the feed has ended.
        /// </summary>
        private readonly int _amountOfItemPerLoad = 10;
        /// <summary>
        /// Filled by FetchMetaDataAsync together with _flashMessage; InitializeAsync opens the
        /// flash message modal only when this is true.
        /// </summary>
        private bool _userHasFlashMessage;
        private FlashMessageDto _flashMessage;
        private bool _isExpanded;
        private bool _isGroupNotificationExpanded;
        private string _searchQuery;
        private string _showMoreText;
        /// <summary>
        /// A plain field, so FetchMetaDataAsync raises ShowConceptPostSwitch itself after changing
        /// it.
        /// </summary>
        private bool _conceptPostFeatureEnabled;
        private bool _showConceptPosts = true;
        /// <summary>
        /// Set while a search or group selection load runs; HandleRefreshCommand ignores
        /// pull-to-refresh until the finally action of LoadPostItems clears it.
        /// </summary>
        private bool _isSearching;

        public ICommand OpenSelectionModalCommand => _openSelectionModalCommand ?? (_openSelectionModalCommand =
            new AsyncHttpRequestCommand(OpenSelectionModal));

        public ICommand TapGroupNotificationCommand => _tapGroupNotificationCommand ?? (_tapGroupNotificationCommand =
            new AsyncCommandWithErrorTracking<GroupNotificationModel>(TapGroupNotification));

        public ICommand DeleteGroupNotificationCommand => _deleteGroupNotificationCommand ?? (_deleteGroupNotificationCommand =
            new AsyncCommandWithErrorTracking<GroupNotificationModel>(DeleteGroupNotification));

        public ICommand ShowMoreGroupNotificationsCommand => _showMoreGroupNotificationsCommand ?? (_showMoreGroupNotificationsCommand = new Command(ShowMoreGroupNotifications));

        public ICommand ImageTappedCommand => _imageTappedCommand ?? (_imageTappedCommand =
            new AsyncCommandWithErrorTracking(ImageTapped));

        public ICommand ItemTappedCommand => _itemTappedCommand ?? (_itemTappedCommand =
            new AsyncCommandWithErrorTracking<TimelinePostForListModel>(ItemTapped));

        public ICommand ToggleLikeCommand => _toggleLikeCommand ?? (_toggleLikeCommand =
            new AsyncCommandWithErrorTracking<TimelinePostForListModel>(ToggleLike));

        public ICommand OpenNotificationsCommand => _openNotificationsCommand ?? (_openNotificationsCommand =
            new AsyncHttpRequestCommand(OpenNotificationScreen));

        public ICommand ItemAppearingCommand => _itemAppearingCommand ?? (_itemAppearingCommand =
            new AsyncCommandWithErrorTracking(ItemAppearing));

        public ICommand PageAppearingCommand => _pageAppearingCommand ?? (_pageAppearingCommand =
            new AsyncHttpRequestCommand(OnAppearing));

        public ICommand PageDisappearingCommand => _pageDisappearingCommand ?? (_pageDisappearingCommand =
            new AsyncHttpRequestCommand(OnDisappearing));

        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand =
            new AsyncCommandWithErrorTracking(HandleRefreshCommand));

        public ICommand SearchCommand => _searchCommand ?? (_searchCommand =
            new AsyncCommandWithErrorTracking(HandleSearchCommand));

        public ICommand OpenCreatePostPageCommand => _openCreatePostPageCommand ?? (_openCreatePostPageCommand =
            new AsyncCommandWithErrorTracking(OpenCreatePostPage));

        public ICommand ShowConceptPostsChangedCommand => _showConceptPostsChangedCommand ?? (_showConceptPostsChangedCommand =
            new AsyncCommandWithErrorTracking(HandleShowConceptPostsCommand));

        public ICommand PublishConceptPostCommand => _publishConceptPostCommand ?? (_publishConceptPostCommand =
            new AsyncCommandWithErrorTracking<TimelinePostForListModel>(PublishConceptPost));

        public ICommand EditConceptPostCommand => _editConceptPostCommand ?? (_editConceptPostCommand =
            new AsyncCommandWithErrorTracking<TimelinePostForListModel>(EditConceptPost));

        public ObservableRangeCollection<GroupNotificationModel> GroupNotifications
        {
            get => _groupNotifications;
            // The setter raises the count-based panel properties; DeleteGroupNotification changes
            // the collection in place instead and raises them by hand.
            set => SetProperty(ref _groupNotifications,
                value,
                () =>
                {
                    RaisePropertyChanged(() => IsGroupNotificationPanelVisible);
                    RaisePropertyChanged(() => IsShowMoreVisible);
                    RaisePropertyChanged(() => ShowMoreText);
                });
        }

        public ObservableRangeCollection<TimelinePostForListModel> Posts
        {
            get => _posts;
            set => SetProperty(ref _posts, value);
        }

        public ObservableRangeCollection<TimelineGroupModel> Groups
        {
            get => _groups;
            set => SetProperty(ref _groups, value);
        }

        public TimelineGroupModel SelectedGroupFilter
        {
            get => _selectedGroupFilter;
            // Setting the filter runs a callback that clears Posts, so the previous group's posts
            // disappear before the new page arrives. This is also why initialization fetches posts
            // only after the metadata, whose ProcessGroups assigns this property.
            set => SetProperty(ref _selectedGroupFilter, value, () => this.Posts.Clear());
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            // Besides deciding in ProcessTimelinePosts whether a result replaces or extends the
            // list, each change re-raises the notification panel properties.
            set => SetProperty(ref _isRefreshing, value,
                () =>
                {
                    RaisePropertyChanged(() => IsGroupNotificationPanelVisible);
                    RaisePropertyChanged(() => IsGroupNotificationExpanded);
                });
        }

        public bool NoPostsFoundAfterSearch
        {
            get => _noPostsFoundAfterSearch;
            set => SetProperty(ref _noPostsFoundAfterSearch, value);
        }

        public bool AllItemsAreLoaded
        {
            get => _allItemsAreLoaded;
            set => SetProperty(ref _allItemsAreLoaded, value);
        }

        public bool CanPostOrEdit
        {
            get => _canPostOrEdit;
            set => SetProperty(ref _canPostOrEdit, value,
                () => { RaisePropertyChanged(() => ShowConceptPostSwitch); });
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            // CaretIcon is derived from this flag, so it is raised along with it.
            set => SetProperty(ref _isExpanded, value, () => { RaisePropertyChanged(() => CaretIcon); });
        }

        public bool IsGroupNotificationExpanded
        {
            get => _isGroupNotificationExpanded;
            set => SetProperty(ref _isGroupNotificationExpanded, value);
        }

        public string CaretIcon => IsExpanded ? "fas-caret-up" : "fas-caret-down";

        public string SearchQuery
        {
            get => _searchQuery;
            set => SetProperty(ref _searchQuery, value);
        }

        /// <summary>
        /// The panel shows while at least one notification remains.
        /// </summary>
        public bool IsGroupNotificationPanelVisible => GroupNotifications.Count > 0;

        /// <summary>
        /// The first notification is always visible, so the toggle is needed only from two
        /// notifications onward.
        /// </summary>
        public bool IsShowMoreVisible => GroupNotifications.Count > 1;

        public string ShowMoreText
        {
            get => _showMoreText;
            set => SetProperty(ref _showMoreText, value);
        }

        /// <summary>
        /// Shown only when the server enables concept posts and the user may create or edit posts.
        /// </summary>
        public bool ShowConceptPostSwitch => _conceptPostFeatureEnabled && CanPostOrEdit;

        public bool ShowConceptPosts
        {
            get => _showConceptPosts;
            set => SetProperty(ref _showConceptPosts, value);
        }

        #endregion Fields & Properties

        #region Services

        private readonly ITimelineAppService _timelineAppService;
        private readonly IMixpanelService _mixpanelService;
        private readonly IApplicationContext _applicationContext;
        private readonly IDataStorageService _dataStorageService;
        private readonly ITimelineService _timelineService;

        public TimelineViewModel(
            ITimelineAppService timelineAppService,
            IApplicationContext applicationContext,
            IMixpanelService mixpanelService,
            IDataStorageService dataStorageService,
            ITimelineService timelineService)
        {
            _timelineAppService = timelineAppService;
            _applicationContext = applicationContext;
            _mixpanelService = mixpanelService;
            _dataStorageService = dataStorageService;
            _timelineService = timelineService;
        }

        #endregion Services

        #region Initialization

        /// <summary>
        /// Order matters here. PageAdded subscribes first. The metadata fetch fills Groups and the
        /// notifications before the first page is requested and before SetShowMoreText reads the
        /// notification count. The flash modal opens only after everything has loaded.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            await SetBusyAsync(async () =>
            {
                PageAdded();
                await FetchMetaDataAsync();
                await FetchPostsAsync();
                SetShowMoreText();
                // Restarts the timing baseline, so the visit OnDisappearing measures begins once
                // the content is loaded.
                startTime = DateTime.Now;

                if (_userHasFlashMessage)
                {
                    await ModalService.ShowModalAsync<FlashMessageModalView>(_flashMessage);
                }
            });
        }

        /// <summary>
        /// Registers this view model with the navigation service and listens for the selection
        /// modal's reply and for group notification changes from a group detail page; PageRemoved
        /// drops both subscriptions.
        /// </summary>
        public override void PageAdded()
        {
            base.PageAdded();
            NavigationService.ViewModels.Add(this);
            MessagingCenter.Instance.Subscribe<SelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged",
                (sender, args) => SelectionModalSelectionChanged(args).SafeFireAndForgetWithErrorTracking());
            // A group change re-runs the metadata fetch, which rebuilds Groups, resets the filter
            // to All groups and, through the SelectedGroupFilter setter, clears Posts.
            MessagingCenter.Instance.SubscribeSafe<MyGroupDetailViewModel>(this, MessagingCenterKeys.GroupNotificationsChanged,
                async (sender) => await FetchMetaDataAsync());
        }

        public override void PageRemoved()
        {
            MessagingCenter.Unsubscribe<SelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged");
            MessagingCenter.Unsubscribe<MyGroupDetailViewModel>(this, MessagingCenterKeys.GroupNotificationsChanged);
        }

        /// <summary>
        /// Fetches one metadata result and spreads it over the groups, the post rights, the flash
        /// message state, the visible notifications and the concept feature flag.
        /// </summary>
        private Task FetchMetaDataAsync()
        {
            return WebRequestExecuter.Execute(
                () => _timelineAppService.GetMetadataForTimeline(),
                result =>
                {
                    ProcessGroups(result.GroupList);
                    CanPostOrEdit = result.CanCreateOrEditPost;

                    _flashMessage = result.FlashMessage;
                    _userHasFlashMessage = result.HasNewFlashMessage;

                    // The notifications pass through GetGroupNotifications first, so ones this
                    // user already dismissed never reach the panel.
                    GroupNotifications = new ObservableRangeCollection<GroupNotificationModel>(
                        GetGroupNotifications(result.TimelineGroupNotifications));

                    _conceptPostFeatureEnabled = result.ConceptPostFeatureEnabled;
                    RaisePropertyChanged(() => ShowConceptPostSwitch);

                    return Task.CompletedTask;
                });
        }

        /// <summary>
        /// Requests the initial page with no group, no search and no cursor, so the server returns
        /// the newest posts. IsRefreshing is false here, so ProcessTimelinePosts appends to the
        /// list that ProcessGroups just emptied.
        /// </summary>
        private Task FetchPostsAsync()
        {
            return WebRequestExecuter.Execute(
                () => _timelineAppService.GetPostsForTimelineList(new GetPostsForTimelineInputDto
                {
                    GroupId = null,
                    MaxResultCount = _amountOfItemPerLoad,
                    TimeOfPostingOfOldestPostInList = null,
                    PostFilterType = PostFilterType.None,
                    IncludeVideos = true,
                    ShowConceptPosts = ShowConceptPosts,
                }),
                result =>
                {
                    ProcessTimelinePosts(result);

                    return Task.CompletedTask;
                });
        }

        #endregion Initialization

        /// <summary>
        /// Requests one page for the optional group, using the current search text and concept
        /// setting. Refresh, search, group selection and the concept switch set IsRefreshing before
        /// calling it, while ItemAppearing calls it for paging.
        /// </summary>
        public Task LoadPostItems(long? groupIdFilter = null)
        {
            // When paging, the cursor is the last post's PublishTime, or its CreationTime if
            // PublishTime is null, so the server returns posts older than the end of the list. An
            // empty list or a refresh gives null, which yields the first page. For example, if the
            // last loaded post was published at 10:15, the next page holds posts before 10:15.
            DateTime? timeOfPostingOfOldestPostInList = !IsRefreshing ? Posts.LastOrDefault()?.PublishTime ?? Posts.LastOrDefault()?.CreationTime : null;

            return WebRequestExecuter.Execute(
                () => _timelineAppService.GetPostsForTimelineList(new GetPostsForTimelineInputDto
                {
                    GroupId = groupIdFilter,
                    MaxResultCount = _amountOfItemPerLoad,
                    TimeOfPostingOfOldestPostInList = timeOfPostingOfOldestPostInList,
                    PostFilterType = PostFilterType.None,
                    SearchQuery = SearchQuery,
                    IncludeVideos = true,
                    ShowConceptPosts = ShowConceptPosts,
                }),
                result =>
                {
                    ProcessTimelinePosts(result);
                    RaisePropertyChanged(() => Posts);

                    return Task.CompletedTask;
                },
                finallyAction: () =>
                {
                    // Runs on success and on failure, so a failed request does not leave paging,
                    // refresh or search blocked.
                    IsRefreshing = false;
                    _isSearching = false;
                    IsBusy = false;
                });
        }

        /// <summary>
        /// Pull-to-refresh is ignored while a search or group selection load runs. Otherwise the
        /// search text is cleared, so the refreshed page is unfiltered while the chosen group
        /// stays.
        /// </summary>
        private Task HandleRefreshCommand()
        {
            if (_isSearching)
            {
                return Task.CompletedTask;
            }

            IsBusy = true;
            SearchQuery = "";
            return SearchOrRefresh();
        }

        /// <summary>
        /// Setting _isSearching blocks pull-to-refresh until LoadPostItems finishes. Afterwards
        /// IsExpanded is true only when the search returned no posts.
        /// </summary>
        private async Task HandleSearchCommand()
        {
            IsBusy = true;
            _isSearching = true;
            await SearchOrRefresh();
            IsExpanded = !Posts.Any();
        }

        private async Task HandleShowConceptPostsCommand()
        {
            IsBusy = true;
            // IsRefreshing makes ProcessTimelinePosts replace the list instead of appending.
            // The chosen group and search query stay applied.
            IsRefreshing = true;
            await LoadOnDemand();
            IsRefreshing = false;

            IsExpanded = false;
        }

        /// <summary>
        /// Maps a page, decides whether the feed has ended and prepares media and author pictures
        /// for each post. It then replaces or extends Posts, depending on IsRefreshing.
        /// </summary>
        private void ProcessTimelinePosts(GetPagedTimelinePostsOutputDto result)
        {
            var timelineList = ObjectMapper.Map<IList<TimelinePostForListModel>>(result.Posts);
            // With a page size of 10, a page of 7 posts sets this true and paging stops. A full
            // page of 10 keeps it false; if the next request then returns 0 posts, it becomes
            // true.
            AllItemsAreLoaded = result.Posts.Count < _amountOfItemPerLoad;
            foreach (var timelinePostListModel in timelineList)
            {
                ProcessIndividualTimelinePosts(timelinePostListModel);
                timelinePostListModel.AuthorPicture = new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(timelinePostListModel.AuthorProfilePicture));
            }

            // A refresh swaps in a new collection through the setter, while paging adds to the
            // existing collection and raises Posts.
            if (IsRefreshing)
            {
                Posts = new ObservableRangeCollection<TimelinePostForListModel>(timelineList);
            }
            else
            {
                Posts.AddRange(timelineList, NotifyCollectionChangedAction.Add);
                RaisePropertyChanged(() => Posts);
            }

            // Clears the busy flag that ItemAppearing set. Further pages are blocked until this
            // runs, or until a failed page request ends.
            IsBusy = false;
        }

        /// <summary>
        /// Copies a post's media into MediaPostAttachments and builds a preview grid of at most
        /// four items; a post without media is left unchanged.
        /// </summary>
        private void ProcessIndividualTimelinePosts(TimelinePostForListModel timelinePostListModel)
        {
            var mediaInPost = timelinePostListModel.Media;

            if (mediaInPost.Count > 0)
            {
                timelinePostListModel.MediaPostAttachments.AddRange(
                    ObjectMapper.Map<IList<AttachmentModel>>(mediaInPost),
                    NotifyCollectionChangedAction.Add);

                // For example, 7 media items keep the first four, and the fourth gets "+ 3" with
                // ShowMoreMedia set so it can show how many are hidden. With 4 or fewer, all items
                // are shown without that label.
                if (mediaInPost.Count > 4)
                {
                    timelinePostListModel.FirstFourMedia = new ObservableRangeCollection<AttachmentModel>(timelinePostListModel.MediaPostAttachments.Take(4));
                    var moreMedia = mediaInPost.Count - 4;
                    timelinePostListModel.FirstFourMedia[3].AmountOfMedia = "+ " + moreMedia;
                    timelinePostListModel.FirstFourMedia[3].ShowMoreMedia = true;
                }
                else
                {
                    timelinePostListModel.FirstFourMedia = new ObservableRangeCollection<AttachmentModel>(timelinePostListModel.MediaPostAttachments);
                }

                RaisePropertyChanged(() => timelinePostListModel.ImageRowHeight);
            }
        }

        /// <summary>
        /// Rebuilds the group choices: an All groups entry first, selected by default, then the
        /// server groups. Assigning SelectedGroupFilter at the end resets the filter and clears
        /// Posts.
        /// </summary>
        private void ProcessGroups(List<GetGroupDto> result)
        {
            // A later metadata fetch replaces the groups instead of appending them again.
            Groups.Clear();
            _groupWithoutAll.Clear();

            var allGroupsOption = new TimelineGroupModel
            {
                GroupName = L.Localize("AllGroups"),
                AllGroups = true,
                IsSelected = true
            };

            Groups.Add(allGroupsOption);

            var groupsToAdd = ObjectMapper.Map<IList<TimelineGroupModel>>(result);

            Groups.AddRange(groupsToAdd, NotifyCollectionChangedAction.Add);
            _groupWithoutAll.AddRange(groupsToAdd, NotifyCollectionChangedAction.Add);

            SelectedGroupFilter = Groups.FirstOrDefault();
        }

        /// <summary>
        /// The All groups entry means no group filter; any other selection sends its Id.
        /// </summary>
        private Task LoadOnDemand()
        {
            return !SelectedGroupFilter.AllGroups
                ? LoadPostItems(_selectedGroupFilter.Id)
                : LoadPostItems();
        }

        /// <summary>
        /// Runs as list items appear, to fetch the next page. IsBusy keeps a second page request
        /// from starting while one is pending; it is cleared when the page is processed or the
        /// request ends.
        /// </summary>
        private Task ItemAppearing()
        {
            if (IsNotBusy && !AllItemsAreLoaded)
            {
                IsBusy = true;

                return LoadOnDemand();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Set from outside before ImageTappedCommand runs; ImageTapped uses its Id to find the
        /// tapped media.
        /// </summary>
        public AttachmentModel LastTappedItem { get; set; }

        private Task OpenCreatePostPage()
        {
            return NavigationService.SetDetailPageAsync(typeof(PostCreateView), null);
        }

        /// <summary>
        /// Builds single-select options from Groups with the current selection marked, and tags the
        /// request with this type so SelectionModalSelectionChanged can recognize the reply.
        /// </summary>
        private Task OpenSelectionModal()
        {
            var models = Groups.Select(x => new SelectionModalModel
            {
                DisplayText = x.GroupName,
                Value = x.Id.ToString(),
                IsSelected = x.IsSelected,
                IsAllItems = x.AllGroups
            }).ToList();

            return ModalService.ShowModalAsync<SelectionModalView>(new SelectionModalInputDto
            {
                IsMultiSelect = false,
                ItemsList = models,
                SubscriberViewModel = GetType()
            });
        }

        /// <summary>
        /// Finds the post whose Media contains the tapped item's Id. If that item is missing from
        /// MediaPostAttachments, the post details open instead. Otherwise only that attachment is
        /// marked selected before the full-screen gallery opens, and a video also opens the video
        /// modal afterwards.
        /// </summary>
        private async Task ImageTapped()
        {
            if (LastTappedItem != null)
            {
                var item = Posts.FirstOrDefault(x => x.Media != null && x.Media.Any(i => i.Id == LastTappedItem.Id));
                if (item == null) return;
                var tappedMediaItem = item.MediaPostAttachments.FirstOrDefault(m => m.Id == LastTappedItem.Id);
                if (tappedMediaItem == null)
                {
                    await ItemTapped(item);
                    return;
                }
                foreach (var itemMediaPostAttachment in item.MediaPostAttachments)
                {
                    itemMediaPostAttachment.IsSelectedMedia = false;
                }
                tappedMediaItem.IsSelectedMedia = true;

                await NavigationService.SetDetailPageAsync(typeof(FullScreenImagesView), item.MediaPostAttachments);
                if (tappedMediaItem.IsVideo)
                {
                    await ModalService.ShowModalAsync<FullScreenVideoModalView>(tappedMediaItem.Src);
                }
            }
        }

        private Task ItemTapped(TimelinePostForListModel itemModel)
        {
            // A null item or an Id of 0 has nothing to open, so navigation is skipped.
            if (itemModel == null || itemModel.Id == 0)
                return Task.CompletedTask;

            return NavigationService.SetDetailPageAsync(typeof(PostDetailsView), itemModel.Id);
        }

        private Task OpenNotificationScreen()
        {
            return NavigationService.SetDetailPageAsync(typeof(NotificationsView), null);
        }

        /// <summary>
        /// The server returns the new like count, while the liked state is flipped locally, and
        /// only after the request succeeds.
        /// </summary>
        private Task ToggleLike(TimelinePostForListModel post)
        {
            return WebRequestExecuter.Execute(
                () => _timelineAppService.ToggleLikePost(new EntityDto<long>(post.Id)),
                result =>
                {
                    post.AmountOfLikesModel = result;
                    post.IsLikedModel = !post.IsLikedModel;

                    return Task.CompletedTask;
                });
        }

        private Task SearchOrRefresh()
        {
            IsRefreshing = true;

            // An Id of 0 is taken as no group filter; ProcessGroups sets no Id on the All groups
            // entry.
            return SelectedGroupFilter.Id == 0 ? LoadPostItems() : LoadPostItems(SelectedGroupFilter.Id);
        }

        /// <summary>
        /// Restarts the timer each time the page shows, so each visit is measured separately.
        /// </summary>
        private Task OnAppearing()
        {
            startTime = DateTime.Now;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends a "Timeline viewed" event with the whole seconds spent. The tracking call is not
        /// awaited, and any exception thrown here is swallowed, so leaving the page always
        /// completes.
        /// </summary>
        private Task OnDisappearing()
        {
            try
            {
                // The whole time spent in seconds. For example, 2 min 5 s yields 125.
                var seconds = (int)DateTime.Now.Subtract(startTime).TotalSeconds;

                // Because && binds tighter than ||, this tracks users who are neither admin nor
                // staff, plus any group admin whatever the other two flags say.
                if (!_applicationContext.Configuration.Custom.GetBoolValue("IsAdmin") && !_applicationContext.Configuration.Custom.GetBoolValue("IsStaff") ||
                    _applicationContext.Configuration.Custom.GetBoolValue("IsGroupAdmin"))
                {
                    // The Type label comes from CanPostOrEdit: users who may post are reported as
                    // Staff, all others as Carer.
                    _mixpanelService.TrackAsync("Timeline viewed", _applicationContext.LoginInfo?.User.Id, new
                    {
                        Type = CanPostOrEdit ? "Staff" : "Carer",
                        TimeSpent = seconds
                    });
                }

                return Task.CompletedTask;
            }
            catch
            {
                return Task.CompletedTask;
            }
        }

        private async Task TapGroupNotification(GroupNotificationModel notificationModel)
        {
            // Pending requests open the detail page of that group, while approved, declined and
            // any other types are simply dismissed.
            switch (notificationModel.NotificationType)
            {
                case TimelineGroupNotificationType.RequestPending:
                    await NavigationService.SetDetailPageAsync(typeof(MyGroupDetailView), notificationModel.GroupId);
                    break;
                default:
                    await DeleteGroupNotification(notificationModel);
                    break;
            }
        }

        /// <summary>
        /// Saves the notification's current user Id list under its group in the logged-in user's
        /// stored data, then removes it from the panel. Entries are keyed by GroupId alone, so a
        /// later dismissal for the same group overwrites the earlier list. If no stored user
        /// matches the login, nothing is saved and the notification stays.
        /// </summary>
        private async Task DeleteGroupNotification(GroupNotificationModel notification)
        {
            var dataStorageUser = _dataStorageService.DataStorageUsers
                .Where(dsu => dsu.LoginInfo != null)
                .FirstOrDefault(dsu => dsu.LoginInfo?.User?.Id == _applicationContext.LoginInfo.User.Id);

            if (dataStorageUser == null) return;

            if (dataStorageUser.DismissedGroupNotifications == null)
            {
                dataStorageUser.DismissedGroupNotifications = new Dictionary<long, List<long>>
                {
                    { notification.GroupId, notification.UserIds }
                };
            }
            else
            {
                if (dataStorageUser.DismissedGroupNotifications.ContainsKey(notification.GroupId))
                {
                    dataStorageUser.DismissedGroupNotifications[notification.GroupId] = notification.UserIds;
                }
                else
                {
                    dataStorageUser.DismissedGroupNotifications.Add(notification.GroupId, notification.UserIds);
                }
            }

            // The storage update is awaited before the panel changes.
            await _dataStorageService.UpdateUserInformation(dataStorageUser);
            GroupNotifications.Remove(notification);
            // The next notification becomes the new first entry, which is always visible.
            if (GroupNotifications.Any()) GroupNotifications.First().IsVisible = true;
            SetShowMoreText();

            // The collection was changed in place rather than replaced, so the dependent
            // properties are raised here instead of by the setter.
            RaisePropertyChanged(() => GroupNotifications);
            RaisePropertyChanged(() => IsGroupNotificationPanelVisible);
            RaisePropertyChanged(() => IsShowMoreVisible);
            RaisePropertyChanged(() => ShowMoreText);
        }

        /// <summary>
        /// Drops notifications this user already dismissed and ones with no users, then maps the
        /// rest to display models whose icon, title, colour and message depend on the type. Only
        /// the first is marked visible; ShowMoreGroupNotifications reveals the rest.
        /// </summary>
        private IEnumerable<GroupNotificationModel> GetGroupNotifications(ICollection<TimelineGroupNotification> timelineGroupNotifications)
        {
            var dataStorageUser = _dataStorageService.DataStorageUsers
                .Where(dsu => dsu.LoginInfo != null)
                .FirstOrDefault(dsu => dsu.LoginInfo?.User?.Id == _applicationContext.LoginInfo.User.Id);

            if (dataStorageUser?.DismissedGroupNotifications != null)
            {
                // ToList copies the candidates, so removing from the source collection in the loop
                // below does not disturb the enumeration.
                var notificationsToRemove = timelineGroupNotifications
                    .Where(x => dataStorageUser.DismissedGroupNotifications.ContainsKey(x.GroupId))
                    .ToList();

                foreach (var notification in notificationsToRemove)
                {
                    dataStorageUser.DismissedGroupNotifications.TryGetValue(notification.GroupId, out var dismissedUserIds);
                    if (dismissedUserIds != null)
                    {
                        // A notification stays hidden only while its user set equals the dismissed
                        // one, in any order. For example, dismissed {5, 7} and current {7, 5}
                        // leave an empty difference, so it is removed. Current {5, 7, 9} leaves
                        // {9}, so it shows again.
                        var symDifference = dismissedUserIds.Except(notification.UserIds).Union(notification.UserIds.Except(dismissedUserIds));
                        if (!symDifference.Any())
                        {
                            // This removes the notification from the collection the caller passed
                            // in.
                            timelineGroupNotifications.Remove(notification);
                        }
                    }
                }
            }

            // Approved gets a check icon and declined a cross, and every other type gets the
            // pending title and a user-check icon. Only declined uses DigiRed; all others use
            // DigiGreen.
            var notificationModels = timelineGroupNotifications
                .Where(x => x.UserCount > 0)
                .Select(x => new GroupNotificationModel
                {
                    ButtonText = x.NotificationType == TimelineGroupNotificationType.RequestPending ? L.Localize("View") : L.Localize("Ok"),
                    GroupId = x.GroupId,
                    UserIds = x.UserIds,
                    GroupName = x.GroupName,
                    NotificationType = x.NotificationType,
                    Icon = x.NotificationType == TimelineGroupNotificationType.RequestApproved ? "fas-check"
                        : (x.NotificationType == TimelineGroupNotificationType.RequestDeclined ? "fas-times"
                            : "fas-user-check"),
                    Message = GetNotificationMessage(x),
                    UserCount = x.UserCount,
                    Title = x.NotificationType == TimelineGroupNotificationType.RequestApproved
                        ? L.Localize("RequestApprovedTitle")
                        : x.NotificationType == TimelineGroupNotificationType.RequestDeclined
                            ? L.Localize("RequestDeclinedTitle")
                            : L.Localize("RequestPendingTitle"),
                    Color = x.NotificationType == TimelineGroupNotificationType.RequestDeclined
                        ? (Color)Application.Current.Resources["DigiRed"]
                        : (Color)Application.Current.Resources["DigiGreen"],
                })
                .ToList();

            if (notificationModels.Any())
            {
                notificationModels.First().IsVisible = true;
            }

            return notificationModels;
        }

        /// <summary>
        /// The pending message takes the user count and the group name, and the declined message
        /// takes the group name. Every other type falls through to the approved message.
        /// </summary>
        private string GetNotificationMessage(TimelineGroupNotification notification)
        {
            switch (notification.NotificationType)
            {
                case TimelineGroupNotificationType.RequestPending:
                    return string.Format(L.Localize("RequestPendingMessage"), notification.UserCount, notification.GroupName);
                case TimelineGroupNotificationType.RequestDeclined:
                    return string.Format(L.Localize("RequestDeclinedMessage"), notification.GroupName);
            }

            return string.Format(L.Localize("RequestApprovedMessage"), notification.GroupName);
        }

        /// <summary>
        /// Toggles the expanded state; the first notification always stays visible, and the rest
        /// follow the flag.
        /// </summary>
        private void ShowMoreGroupNotifications()
        {
            IsGroupNotificationExpanded = !IsGroupNotificationExpanded;
            SetShowMoreText();

            foreach (var model in GroupNotifications.Skip(1))
            {
                model.IsVisible = IsGroupNotificationExpanded;
            }

            RaisePropertyChanged(() => GroupNotifications);
        }

        /// <summary>
        /// Collapsed text shows the total count, so three notifications format SeeAllUpdates with
        /// 3; expanded text is Close.
        /// </summary>
        private void SetShowMoreText()
        {
            ShowMoreText = IsGroupNotificationExpanded
                ? L.Localize("Close")
                : string.Format(L.Localize("SeeAllUpdates"), GroupNotifications.Count);
        }

        #region Selection Modal Methods

        /// <summary>
        /// Handles the selection modal's reply sent over MessagingCenter; replies addressed to
        /// another view model type are ignored.
        /// </summary>
        private Task SelectionModalSelectionChanged(SelectionModalOutputDto args)
        {
            if (args.SubscriberViewModel != GetType())
                return Task.CompletedTask;

            // These flags make the load replace the list and hold off pull-to-refresh until the
            // finally action of LoadPostItems clears them.
            IsBusy = true;
            _isSearching = true;
            IsRefreshing = true;

            // The modal is opened as single-select, so only the first returned Id is used.
            var group = args.ItemIdsList.First();
            Groups.First(g => g.IsSelected).IsSelected = false;

            var selected = Groups.FirstOrDefault(g => g.Id == group);

            IsExpanded = false;

            // An unknown Id or the All groups entry falls back to the first entry, which
            // ProcessGroups makes All groups, and loads without a group filter.
            if (selected != null && !selected.AllGroups)
            {
                selected.IsSelected = true;
                // Assigning the filter clears Posts before the new page is requested.
                SelectedGroupFilter = selected;
                return LoadPostItems(selected.Id);
            }

            Groups.First().IsSelected = true;
            SelectedGroupFilter = Groups.First();
            return LoadPostItems();
        }
        #endregion

        /// <summary>
        /// Fetches the full post, converts it into a detail model through the timeline service and
        /// opens the create page with it for editing; request errors are shown as dialogs.
        /// </summary>
        private Task EditConceptPost(TimelinePostForListModel post)
        {
            return SetBusyAsync(() =>
            {
                var input = new GetIndividualPostInputDto { EntityId = post.Id, IncludeVideos = true };
                return WebRequestExecuter.Execute(
                () => _timelineAppService.GetIndividualPost(input),
                result =>
                {
                    var model = _timelineService.GetTimelinePostDetailModel(result);
                    return NavigationService.SetDetailPageAsync(typeof(PostCreateView), model);
                }, showErrorsDialogs: true);
            });
        }

        /// <summary>
        /// Publishing happens only after the user confirms; a successful request then updates the
        /// local copy of the post.
        /// </summary>
        private async Task PublishConceptPost(TimelinePostForListModel post)
        {
            var accepted = await UserDialogs.Instance.ConfirmAsync(L.Localize("TimelineConceptPostConfirmPost"), L.Localize("TimelinePostConcept"), L.Localize("Place"), L.Localize("Cancel"));

            if (accepted)
            {
                await SetBusyAsync(() =>
                {
                    return WebRequestExecuter.Execute(
                        () => _timelineAppService.PublishConceptPost(post.Id),
                        () =>
                        {
                            var index = Posts.IndexOf(post);
                            // If the post has left the list meanwhile, IndexOf returns -1, and
                            // only the server state changes.
                            if (index != -1)
                            {
                                Posts[index].PublishTime = DateTime.UtcNow;
                                Posts[index].IsConcept = false;
                                // The collection is replaced with a copy holding the same items,
                                // so the bound list re-renders the changed post.
                                Posts = new ObservableRangeCollection<TimelinePostForListModel>(Posts);
                            }
                            return Task.CompletedTask;
                        });
                });
            }
        }
    }
}
