/*
 * Lists the people in one group, either as students or as members depending on the incoming
 * MyGroupUserDetailDto's IsStudentOverview flag, and opens the carer or role page for a chosen
 * person. InitializeAsync fills the list from the DTO and sets CanEdit from the group's
 * IsTeacherOrGroupAdmin value in the GetMetadata result. PageAppearingCommand reloads the group
 * from the server and refreshes the list that matches UserToGroupRelation, but only once
 * _initialized is set. The first appearance after initialization only sets that flag.
 * GoToUserCarers clears it, so the appearance right after it is also skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.MyGroups;

namespace Ralvavik.Belnetix.ViewModels.MyGroups
{
    public class MyGroupUsersViewModel : XamarinViewModel
    {
        public ICommand GoToUserCarersCommand => _goToUserCarersCommand ?? (_goToUserCarersCommand =
                                                     new AsyncCommandWithErrorTracking<TeacherGroupsStudentsOutputDto>(GoToUserCarers));

        public ICommand GoToStudentRolesCommand => _goToStudentRolesCommand ?? (_goToStudentRolesCommand =
                                                       new AsyncCommandWithErrorTracking<TeacherGroupsStudentsOutputDto>(GoToStudentRoles));

        public ICommand GoToUserRolesCommand => _goToUserRolesCommand ?? (_goToUserRolesCommand =
                                                    new AsyncCommandWithErrorTracking<GroupUserDto>(GoToUserRoles));

        public ICommand PageAppearingCommand => _pageAppearingCommand ?? (_pageAppearingCommand =
                                                    new AsyncCommandWithErrorTracking(PageAppearingAsync));

        public bool IsStudentOverview
        {
            get => _isStudentOverview;
            set => SetProperty(ref _isStudentOverview, value);
        }

        public List<TeacherGroupsStudentsOutputDto> Students
        {
            get => _students;
            set => SetProperty(ref _students, value);
        }
		 
        public List<GroupUserDto> Members
        {
            get => _members;
            set => SetProperty(ref _members, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool CanEdit
        {
            get => _canEdit;
            set => SetProperty(ref _canEdit, value);
        }

        /// <summary>
        /// A plain auto-property without change notification: it is set once from the DTO, and
        /// PageAppearingAsync reads it to pick which list to refresh.
        /// </summary>
        public UserToGroupRelation? UserToGroupRelation { get; set; }

        public MyGroupUsersViewModel(IMyGroupsDetailAppService myGroupsDetailAppService, IAccessTokenManager accessTokenManager, IMyGroupsListAppService myGroupListAppService)
        {
            _myGroupsDetailAppService = myGroupsDetailAppService;
            _accessTokenManager = accessTokenManager;
            _myGroupListAppService = myGroupListAppService;
        }

        /// <summary>
        /// Lists are swapped as whole objects rather than changed in place, so the property
        /// setters' notifications are what refresh the view.
        /// </summary>
        private List<TeacherGroupsStudentsOutputDto> _students = new List<TeacherGroupsStudentsOutputDto>();
        private List<GroupUserDto> _members = new List<GroupUserDto>();

        public override Task InitializeAsync(object input)
        {
            var groupData = (MyGroupUserDetailDto)input;
            _groupId = groupData.GroupId;
            _isClassGroup = groupData.IsClassGroup;

            Title = groupData.Title;
            IsStudentOverview = groupData.IsStudentOverview;
            UserToGroupRelation = groupData.UserToGroupRelation;

            // Only one of the two lists is taken from the DTO; the other keeps its empty initial
            // list.
            if (IsStudentOverview)
            {
                Students = groupData.Students;
            }
            else
            {
                Members = groupData.Members;
            }

            return WebRequestExecuter.Execute(
                async () => await _myGroupListAppService.GetMetadata(),
                async result =>
                {
                    // Single requires exactly one group with this id in the metadata; none or
                    // several would throw inside the callback.
                    CanEdit = result.Groups.Single(x => x.Id == _groupId).IsTeacherOrGroupAdmin;
                    await Task.CompletedTask;
                });
        }

        private async Task PageAppearingAsync()
        {
            // On the first appearance the list already came with the navigation data, so the
            // reload is skipped and only the flag is set.
            if (_initialized)
            {
                await
                    SetBusyAsync(async () =>
                    {
                        await WebRequestExecuter.Execute(
                            async () => await _myGroupsDetailAppService.GetGroupForMyGroups(_groupId),
                            groupData =>
                            {
                                // A null relation or any value outside these four cases leaves
                                // both lists as they are. Teacher and group admin data both go
                                // into Members, the list used when IsStudentOverview is false.
                                switch (UserToGroupRelation)
                                {
                                    case Groups.Dto.UserToGroupRelation.Student:
                                        Students = groupData.StudentData;
                                        break;
                                    case Groups.Dto.UserToGroupRelation.Member:
                                        Members = groupData.MemberData;
                                        break;
                                    case Groups.Dto.UserToGroupRelation.Teacher:
                                        Members = groupData.TeacherData;
                                        break;
                                    case Groups.Dto.UserToGroupRelation.GroupAdmin:
                                        Members = groupData.GroupAdminData;
                                        break;
                                }
                                return Task.CompletedTask;
                            });
                    });

                return;
            }

            _initialized = true;
        }

        private Task GoToUserCarers(TeacherGroupsStudentsOutputDto user)
        {
            // Clearing the flag makes the next appearance only set it again instead of reloading.
            // That applies even when the student has no carers and no navigation follows.
            _initialized = false;
            // The carers page opens only when the student has at least one carer name.
            return user.CarerNames.Any() ? NavigationService.SetDetailPageAsync(typeof(MyGroupCarersView), user, true) : Task.CompletedTask;
        }

        private async Task GoToStudentRoles(TeacherGroupsStudentsOutputDto student)
        {
            // The student is reduced to a GroupUserDto with name and id so the roles page gets the
            // same input as from the member list. Unlike GoToUserRoles, this path has no check
            // against the signed-in user.
            var user = new GroupUserDto { FullName = student.FullName, Id = student.Id };

            await NavigationService.SetDetailPageAsync(typeof(MyGroupUserRolesView), new MyGroupUserRolesDto { User = user, GroupId = _groupId, IsClassGroup = _isClassGroup }, true);
        }

        private async Task GoToUserRoles(GroupUserDto user)
        {
            // The signed-in user's id from the authentication result is compared with the chosen
            // user. A match shows the CannotChangeOwnRole alert without awaiting it and opens
            // nothing.
            if (_accessTokenManager.AuthenticateResult.UserId == user.Id)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(Localization.L.Localize("CannotChangeOwnRole"), null);
                return;
            }

            await NavigationService.SetDetailPageAsync(typeof(MyGroupUserRolesView), new MyGroupUserRolesDto { User = user, GroupId = _groupId, IsClassGroup = _isClassGroup }, true);
        }

        private ICommand _goToUserCarersCommand;
        private ICommand _goToStudentRolesCommand;
        private ICommand _goToUserRolesCommand;
        private ICommand _pageAppearingCommand;

        private bool _isStudentOverview;

        private string _title;
        private bool _canEdit;
        private long _groupId;
        private bool _isClassGroup;

        private bool _initialized;

        readonly IAccessTokenManager _accessTokenManager;
        private readonly IMyGroupsDetailAppService _myGroupsDetailAppService;
        private readonly IMyGroupsListAppService _myGroupListAppService;
    }
}
