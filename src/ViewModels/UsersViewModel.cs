/*
 * Pages the school's user list in steps of 20. The first page loads under the busy indicator when
 * the page opens. Later pages load without it, when the last loaded row appears and the server's
 * total count shows more users exist. Tapping a user opens the detail page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Models.Users;
using Ralvavik.Belnetix.Users;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;

namespace Ralvavik.Belnetix.ViewModels
{
    /// <summary>
    /// Lists the school's users page by page; a tapped user opens <see cref="UserDetailsView"/>.
    /// </summary>
    public class UsersViewModel : XamarinViewModel
    {
        private const int PageSize = 20;

        private readonly IUserListAppService _userListAppService;
        private ObservableRangeCollection<UserListModel> _users = new ObservableRangeCollection<UserListModel>();
        private ICommand _userTappedCommand;
        private int _totalCount;
        /// <summary>
        /// Blocks overlapping page requests: it is true from the start of LoadNextPage until its
        /// finallyAction runs.
        /// </summary>
        private bool _isLoading;

        public ICommand UserTappedCommand => _userTappedCommand ??= new AsyncCommandWithErrorTracking<UserListModel>(UserTapped);

        public ObservableRangeCollection<UserListModel> Users
        {
            get => _users;
            set => SetProperty(ref _users, value);
        }

        public UsersViewModel(IUserListAppService userListAppService)
        {
            _userListAppService = userListAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            return SetBusyAsync(LoadNextPage);
        }

        /// <summary>
        /// Loads the next page once the last loaded row appears and the server has more users.
        /// </summary>
        public Task LoadMoreUserIfNeedsAsync(UserListModel user)
        {
            // Only the last loaded row triggers a load. For example, with 20 of 35 users loaded,
            // the 20th row appearing requests SkipCount 20 and MaxResultCount 20, and the server
            // returns the remaining 15.
            if (user == null || _isLoading || Users.Count >= _totalCount || Users.LastOrDefault() != user)
            {
                return Task.CompletedTask;
            }

            return LoadNextPage();
        }

        private Task LoadNextPage()
        {
            _isLoading = true;
            return WebRequestExecuter.Execute(
                () => _userListAppService.GetUsers(new PagedResultRequestDto { SkipCount = Users.Count, MaxResultCount = PageSize }),
                result =>
                {
                    _totalCount = result.TotalCount;
                    Users.AddRange(ObjectMapper.Map<List<UserListModel>>(result.Items));
                    return Task.CompletedTask;
                },
                finallyAction: () => _isLoading = false);
        }

        private Task UserTapped(UserListModel user)
        {
            // The tapped model itself is passed as the detail page's navigation data.
            return NavigationService.SetDetailPageAsync(typeof(UserDetailsView), user, true);
        }
    }
}
