/*
 * Edits which relations one user holds in one group: member, student, group admin and teacher.
 * InitializeAsync takes the user and group ids from a MyGroupUserRolesDto, loads the user through
 * GetUserForEdit and ticks a flag for each relation the user already has in that group. It also
 * records whether the member, student and teacher relations were automatic, and uses the user's
 * assigned roles to decide whether the teacher and student options are available.
 * SaveUserGroupRelationCommand turns the ticked flags back into a relation list. It asks for
 * confirmation when that list is empty, sends the list with ChangeGroupRelationsForUser and then
 * navigates back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels.MyGroups
{
    public class MyGroupUserRolesViewModel : XamarinViewModel
    {
        public ICommand SaveUserGroupRelationCommand => _saveUserGroupRelationCommand ?? (_saveUserGroupRelationCommand = new AsyncCommandWithErrorTracking(SaveUserGroupRelation));

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public bool StudentSelected
        {
            get => _studentSelected;
            set => SetProperty(ref _studentSelected, value);
        }

        public bool MemberSelected
        {
            get => _memberSelected;
            set => SetProperty(ref _memberSelected, value);
        }

        public bool GroupAdminSelected
        {
            get => _groupAdminSelected;
            set => SetProperty(ref _groupAdminSelected, value);
        }

        public bool TeacherSelected
        {
            get => _teacherSelected;
            set => SetProperty(ref _teacherSelected, value);
        }

        /// <summary>
        /// Set only from the loaded roles in InitializeAsync; nothing in this class writes it
        /// afterwards.
        /// </summary>
        public bool IsTeacherAvailable
        {
            get => _isTeacherAvailable;
            set => SetProperty(ref _isTeacherAvailable, value);
        }

        public bool IsStudentAvailable
        {
            get => _isStudentAvailable;
            set => SetProperty(ref _isStudentAvailable, value);
        }

        /// <summary>
        /// The automatic flags come only from the loaded relations and are not part of the request
        /// that SaveUserGroupRelation sends.
        /// </summary>
        public bool IsStudentAutomatic
        {
            get => _isStudentAutomatic;
            set => SetProperty(ref _isStudentAutomatic, value);
        }

        public bool IsTeacherAutomatic
        {
            get => _isTeacherAutomatic;
            set => SetProperty(ref _isTeacherAutomatic, value);
        }

        public bool IsMemberAutomatic
        {
            get => _isMemberAutomatic;
            set => SetProperty(ref _isMemberAutomatic, value);
        }

        public MyGroupUserRolesViewModel(IMyGroupsDetailAppService myGroupsDetailAppService)
        {
            _myGroupsDetailAppService = myGroupsDetailAppService;
        }

        public override async Task InitializeAsync(object input)
        {
            // Any other input type throws InvalidCastException. The ids are stored before the
            // request because both the result callback and the later save read them.
            var userData = (MyGroupUserRolesDto)input;

            _groupId = userData.GroupId;
            _userId = userData.User.Id;
            UserName = userData.User.FullName;

            await WebRequestExecuter.Execute(
                async () => await _myGroupsDetailAppService.GetUserForEdit(_userId),
                async result =>
                {
                    // A user can hold several relations in the same group, so every matching entry
                    // is kept. When none match, an alert is shown and every flag keeps its default
                    // of false.
                    var groupRelations = result.Groups.Where(g => g.GroupId == _groupId).ToList();
                    if (!groupRelations.Any())
                    {
                        await UserDialogs.Instance.AlertAsync(L.Localize("SomethingWentWrong"));
                        return;
                    }

                    foreach (var relation in groupRelations)
                    {
                        // Relation ids outside these four cases are ignored. GroupAdmin has no
                        // automatic flag to record.
                        switch ((UserToGroupRelation)relation.RelationId)
                        {
                            case UserToGroupRelation.Student:
                                StudentSelected = true;
                                IsStudentAutomatic = relation.Automatic;
                                break;
                            case UserToGroupRelation.Member:
                                MemberSelected = true;
                                IsMemberAutomatic = relation.Automatic;
                                break;
                            case UserToGroupRelation.GroupAdmin:
                                GroupAdminSelected = true;
                                break;
                            case UserToGroupRelation.Teacher:
                                TeacherSelected = true;
                                IsTeacherAutomatic = relation.Automatic;
                                break;
                        }
                    }

                    // Only roles that are both assigned and of the matching kind count. For
                    // example, a user whose only staff role is unassigned leaves
                    // IsTeacherAvailable false.
                    IsTeacherAvailable = result.Roles.Any(r => r.IsAssigned && r.IsStaffRole);
                    IsStudentAvailable = result.Roles.Any(r => r.IsAssigned && r.IsStudentRole);

                    await Task.CompletedTask;
                });
        }

        private async Task SaveUserGroupRelation()
        {
            // The list is built in a fixed order whatever order the flags were ticked in. For
            // example, Teacher and Member ticked gives [Member, Teacher].
            var relations = new List<UserToGroupRelation>();
            if (MemberSelected)
            {
                relations.Add(UserToGroupRelation.Member);
            }

            if (StudentSelected)
            {
                relations.Add(UserToGroupRelation.Student);
            }

            if (GroupAdminSelected)
            {
                relations.Add(UserToGroupRelation.GroupAdmin);
            }

            if (TeacherSelected)
            {
                relations.Add(UserToGroupRelation.Teacher);
            }

            // An empty list shows a confirmation built from the NoLongerGroupMember text and the
            // user's name. Choosing cancel returns before any request is sent.
            if (!relations.Any())
            {
                var confirmed = await UserDialogs.Instance.ConfirmAsync(L.Localize("NoLongerGroupMember", UserName), L.Localize("AreYouSure"), L.Localize("Ok"), L.Localize("Cancel"));
                if (!confirmed)
                {
                    return;
                }
            }

            // Sends every ticked relation, unchanged ones included, for the stored group and user.
            // Navigating back happens only in the callback passed after the request.
            await WebRequestExecuter.Execute(
                () => _myGroupsDetailAppService.ChangeGroupRelationsForUser(
                    new ChangeGroupRelationsForUserDto
                    {
                        GroupId = _groupId,
                        UserId = _userId,
                        Relations = relations
                    }),
                async () =>
                {
                    await NavigationService.GoBackAsync();
                },
                loading: true);
        }

        private ICommand _saveUserGroupRelationCommand;

        /// <summary>
        /// Filled in InitializeAsync; a save before that would send both ids as zero.
        /// </summary>
        private long _groupId;
        private long _userId;

        private string _userName;

        private bool _studentSelected;
        private bool _memberSelected;
        private bool _groupAdminSelected;
        private bool _teacherSelected;

        private bool _isTeacherAvailable;
        private bool _isStudentAvailable;

        private bool _isStudentAutomatic;
        private bool _isTeacherAutomatic;
        private bool _isMemberAutomatic;

        private readonly IMyGroupsDetailAppService _myGroupsDetailAppService;
    }
}
