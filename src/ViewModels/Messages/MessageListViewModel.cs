/*
 * Pages through the user's messages ten at a time and keeps Posts in step with search, refresh and
 * the unread filter. LoadPostItems is the single loader: normally it appends the page after the
 * items already shown, while IsRefreshing is set it fetches from the start and replaces the list.
 * ItemAppearing requests further pages, guarded by IsBusy and AllItemsAreLoaded. Refresh, search
 * and the unread toggle all go through SearchOrRefresh, which resets paging first. Tapping a row
 * opens the detail view with the message id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;
using Ralvavik.Belnetix.Models.Messages;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.Messages;
using ICommand = System.Windows.Input.ICommand;

namespace Ralvavik.Belnetix.ViewModels.Messages
{
    /// <summary>
    /// Has the call of the <see cref="MessageListView"/> and his functions
    /// </summary>
    public class MessageListViewModel : XamarinViewModel
    {
        private ICommand _openCreateNewMessageCommand;
        public ICommand OpenCreateNewMessageCommand => _openCreateNewMessageCommand ?? (_openCreateNewMessageCommand = new AsyncHttpRequestCommand(OpenCreateNewMessage));
        private ICommand _refreshCommand;
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new AsyncCommandWithErrorTracking(HandleRefreshCommand));
        private ICommand _searchCommand;
        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new AsyncCommandWithErrorTracking(HandleSearchCommand));
        private ICommand _itemTappedCommand;
        public ICommand ItemTappedCommand => _itemTappedCommand ?? (_itemTappedCommand = new AsyncCommandWithErrorTracking(ItemTapped));
        private ICommand _itemAppearingCommand;
        public ICommand ItemAppearingCommand => _itemAppearingCommand ?? (_itemAppearingCommand = new AsyncCommandWithErrorTracking(ItemAppearing));
        private ICommand _showUnreadMessagesOnlyCommand;
        /// <summary>
        /// Uses the same handler as search, so toggling the unread filter reloads from the first
        /// page with the current query.
        /// </summary>
        public ICommand ShowUnreadMessagesOnlyCommand => _showUnreadMessagesOnlyCommand ?? (_showUnreadMessagesOnlyCommand = new AsyncCommandWithErrorTracking(HandleSearchCommand));
        /// <summary>
        /// Gets / sets the Posts
        /// </summary>
        /// <value>The posts.</value>
        public ObservableRangeCollection<MessageListModel> Posts
        {
            get => _posts;
            set => SetProperty(ref _posts, value);
        }

        /// <summary>
        /// Gets / sets the selected message
        /// </summary>
        /// <value>The selected message.</value>
        public MessageListModel SelectedMessage
        {
            get => _selectedMessage;
            set
            {
                _selectedMessage = value;
                RaisePropertyChanged(() => SelectedMessage);
            }
        }

        /// <summary>
        /// Gets / sets if the list is refreshing
        /// </summary>
        /// <value><c>true</c> if this instance is refreshing; otherwise, <c>false</c>.</value>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Gets / sets if all items are loaded
        /// </summary>
        /// <value><c>true</c> if [all items are loaded]; otherwise, <c>false</c>.</value>
        public bool AllItemsAreLoaded
        {
            get => _allItemsAreLoaded;
            set => SetProperty(ref _allItemsAreLoaded, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value, () =>
            {
                // CaretIcon is derived from IsExpanded, so its change is raised only when
                // IsExpanded actually changes.
                OnPropertyChanged(nameof(CaretIcon));
            });
        }
        public string CaretIcon => IsExpanded ? "fas-caret-up" : "fas-caret-down";

        public string SearchQuery
        {
            get => _searchQuery;
            set => SetProperty(ref _searchQuery, value);
        }

        public bool ShowUnreadMessagesOnly
        {
            get => _showUnreadMessagesOnly;
            set => SetProperty(ref _showUnreadMessagesOnly, value);
        }

        /// <summary>
        /// Page size sent as MaxResultCount; a page with fewer items than this is taken as the last
        /// one.
        /// </summary>
        private readonly int _amountOfItemPerLoad = 10;

        private ObservableRangeCollection<MessageListModel> _posts = new ObservableRangeCollection<MessageListModel>();

        private MessageListModel _selectedMessage;

        private bool _isRefreshing;
        private bool _allItemsAreLoaded = false;
        /// <summary>
        /// True while HandleSearchCommand is loading; a refresh that arrives during that time is
        /// ignored.
        /// </summary>
        private bool _isSearching;
        private bool _isExpanded;
        private string _searchQuery;
        private bool _showUnreadMessagesOnly;

        private readonly IMessageListAppService _messageListAppService;

        public MessageListViewModel(
            IMessageListAppService messageListAppService)
        {
            _messageListAppService = messageListAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // On first load IsRefreshing is false and Posts is empty, so the request skips 0 items
            // and the page is appended to the empty list.
            return SetBusyAsync(() => 
            {
                return LoadPostItems();
            });
        }

        public Task LoadPostItems()
        {
            // Taken when the request is sent, so a page that arrives during a refresh is still
            // appended and the refresh's answer still replaces the list.
            var isRefreshing = IsRefreshing;
            return WebRequestExecuter.Execute(() =>
            {
                return _messageListAppService.GetUserMessages(new GetUserMessagesInputDto
                {
                    MaxResultCount = _amountOfItemPerLoad,
                    SkipCount = isRefreshing ? 0 :Posts.Count,
                    SearchQuery = SearchQuery,
                    ShowUnreadMessagesOnly = ShowUnreadMessagesOnly
                });
            },
            result =>
            {
                var mappedItems = ObjectMapper.Map<IList<MessageListModel>>(result.Items);

                // Example with 23 messages: pages of 10, 10 and 3 come back, and the third sets
                // this true. With exactly 20, a third request returning 0 items sets it.
                AllItemsAreLoaded = mappedItems.Count < _amountOfItemPerLoad;
                // A refresh or search swaps in a new collection. A normal page is added to the
                // existing one, and Posts is raised again as well.
                if (isRefreshing)
                    Posts = new ObservableRangeCollection<MessageListModel>(mappedItems);
                else
                {
                    Posts.AddRange(mappedItems, NotifyCollectionChangedAction.Add);
                    RaisePropertyChanged(() => Posts);
                }
                return Task.CompletedTask;
            },
            finallyAction: () =>
            {
                // Both flags are cleared here and not by the callers. This is what lets
                // ItemAppearing request the next page again.
                IsRefreshing = false;
                IsBusy = false;
            });
        }
        private Task ItemAppearing()
        {
            // IsBusy doubles as the paging lock: it is set before the request, so further
            // appearing items do not start a second load of the same page.
            if (IsNotBusy && !AllItemsAreLoaded)
            {
                IsBusy = true;
                return LoadPostItems();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Navigates to the <see cref="MessageDetailView"/> with the Id of the selected message as navigation data
        /// </summary>
        /// <returns>The tapped.</returns>
        private async Task ItemTapped()
        {
            if (SelectedMessage != null)
            {
                await NavigationService.SetDetailPageAsync(typeof(MessageDetailView),
                    _selectedMessage.Id);
                // Clearing the selection after navigating lets the same row be selected again
                // later.
                SelectedMessage = null;
            }
        }

        private Task OpenCreateNewMessage()
        {
            return NavigationService.SetDetailPageAsync(typeof(MessageCreateView));
        }

        private Task HandleRefreshCommand()
        {
            // During a search, pull-to-refresh does nothing; otherwise the search text is cleared,
            // so a refresh shows the unfiltered list, still respecting the unread flag.
            if (!_isSearching)
            {
                IsBusy = true;
                SearchQuery = "";
                return SearchOrRefresh();
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        private async Task HandleSearchCommand()
        {
            IsBusy = true;
            _isSearching = true;
            await SearchOrRefresh();
            // When the search returns no posts, the panel is expanded and CaretIcon points up;
            // otherwise it is collapsed.
            IsExpanded = !Posts.Any();
            _isSearching = false;
        }

        private Task SearchOrRefresh()
        {
            // Clearing AllItemsAreLoaded lets paging resume after a previous last page, and
            // IsRefreshing makes LoadPostItems start at 0 and replace Posts.
            AllItemsAreLoaded = false;
            IsRefreshing = true;
            return LoadPostItems();
        }
    }
}
