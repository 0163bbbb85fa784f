/*
 * Loads one group's details by id and exposes them as bindable lists and count strings for its
 * students, members, admins, teachers and pending applicants. InitializeAsync only stores the id.
 * The data is fetched each time the page-appearing command runs, and that fetch replaces every
 * list and count through the property setters, which also raise the matching "present" flags. The
 * navigation commands hand the currently loaded list to a shared user-list page and do nothing
 * when that list is empty. Approving or rejecting asks for confirmation, sends a one-element list
 * to the service, updates the pending and member lists locally, then broadcasts a notification
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;
using Ralvavik.Belnetix.Views.MyGroups;
using Xamarin.Essentials;
using MvvmHelpers;
using Ralvavik.Belnetix.ApiClient;
using Xamarin.Forms;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;

namespace Ralvavik.Belnetix.ViewModels.MyGroups
{
	public class MyGroupDetailViewModel : XamarinViewModel
	{
		#region private fields
		ICommand _approveUserCommand;
		ICommand _rejectUserCommand;
		ICommand _copyGroupCodeToClipboardCommand;
		ICommand _shareGroupCodeCommand;
		ICommand _goToStudentDetailModalCommand;
		ICommand _goToMemberDetailModalCommand;
		ICommand _goToAdminsDetailModalCommand;
		ICommand _goToTeachersDetailModalCommand;
		ICommand _goToEditGroupScreenCommand;
		ICommand _pageAppearingCommand;
		ICommand _openPrintGroupCodeModalCommand;
		string _groupCode;
		bool _isClassGroup;
		/// <summary>
		/// Holds the id taken from the navigation data in InitializeAsync; fetching, assessing,
		/// navigation and printing all send this value.
		/// </summary>
		long _groupId;
		readonly IMyGroupsDetailAppService _myGroupsDetailAppService;
		private readonly IApplicationContext _applicationContext;
		#endregion

		#region Public Commands
		public ICommand ApproveUserCommand =>
			_approveUserCommand ??= new AsyncCommandWithErrorTracking<GroupUserDto>(ApproveUser);

		public ICommand RejectUserCommand =>
			_rejectUserCommand ??= new AsyncCommandWithErrorTracking<GroupUserDto>(RejectUser);

		public ICommand CopyGroupCodeToClipboardCommand =>
			_copyGroupCodeToClipboardCommand ??= new AsyncCommandWithErrorTracking(CopyGroupCodeToClipboard);

		public ICommand ShareGroupCodeCommand =>
			_shareGroupCodeCommand ??= new AsyncCommandWithErrorTracking(ShareGroupCode);

		public ICommand GoToStudentDetailModalCommand =>
			_goToStudentDetailModalCommand ??= new AsyncCommandWithErrorTracking(GoToStudentDetailModal);

		public ICommand GoToMemberDetailModalCommand =>
			_goToMemberDetailModalCommand ??= new AsyncCommandWithErrorTracking(GoToMembersDetailModal);

		public ICommand GoToAdminsDetailModalCommand =>
			_goToAdminsDetailModalCommand ??= new AsyncCommandWithErrorTracking(GoToAdminsDetailModal);

		public ICommand GoToTeachersDetailModalCommand =>
			_goToTeachersDetailModalCommand ??= new AsyncCommandWithErrorTracking(GoToTeachersDetailModal);

		public ICommand GoToEditGroupScreenCommand =>
			_goToEditGroupScreenCommand ??= new AsyncCommandWithErrorTracking(GoToEditGroupScreen);

		/// <summary>
		/// Each run of this command refetches and replaces all group data, so the page shows fresh
		/// lists whenever it reappears.
		/// </summary>
		public ICommand PageAppearingCommand =>
			_pageAppearingCommand ??=
				new AsyncHttpRequestCommand(PageAppearingAsync);

		public ICommand OpenPrintGroupCodeModalCommand =>
			_openPrintGroupCodeModalCommand ??=
				new AsyncHttpRequestCommand(OpenPrintGroupCodeModal);
		#endregion

		#region Public Properties
		List<TeacherGroupsStudentsOutputDto> _groupStudents = new List<TeacherGroupsStudentsOutputDto>();
		public List<TeacherGroupsStudentsOutputDto> GroupStudents
		{
			get
			{
				return _groupStudents;
			}
			set
			{
				// GroupStudentsPresent is computed, so it is raised here whenever the list is
				// replaced; the student list is never changed in place in this class.
				SetProperty(ref _groupStudents, value, () =>
				{
					RaisePropertyChanged(() => GroupStudentsPresent);
				});
			}
		}
		/// <summary>
		/// Unlike the other counts, the student count is taken as a ready-made string from the
		/// server rather than computed from a list length.
		/// </summary>
		string _studentCount = "";
		public string StudentCount
		{
			get
			{
				return _studentCount;
			}
			set
			{
				SetProperty(ref _studentCount, value);
			}
		}
		public bool GroupStudentsPresent
		{
			get
			{
				return GroupStudents.Any();
			}
		}
		/// <summary>
		/// An observable collection, so UpdateMembers can add an approved user in place without
		/// replacing the list.
		/// </summary>
		ObservableRangeCollection<GroupUserDto> _groupMembers = new ObservableRangeCollection<GroupUserDto>();
		public ObservableRangeCollection<GroupUserDto> GroupMembers
		{
			get
			{

				return _groupMembers;
			}
			set
			{
				SetProperty(ref _groupMembers, value, () =>
				{
					RaisePropertyChanged(() => GroupMembersPresent);
				});
			}
		}
		string _groupMemberCount = "";
		public string GroupMemberCount
		{
			get
			{

				return _groupMemberCount;
			}
			set
			{
				SetProperty(ref _groupMemberCount, value);
			}
		}
		public bool GroupMembersPresent
		{
			get
			{

				return GroupMembers.Any();
			}
		}
		List<GroupUserDto> _groupAdmins = new List<GroupUserDto>();
		public List<GroupUserDto> GroupAdmins
		{
			get
			{
				return _groupAdmins;
			}
			set
			{
				SetProperty(ref _groupAdmins, value, () =>
				{
					RaisePropertyChanged(() => GroupAdminPresent);
				});
			}
		}
		string _groupAdminCount = "";
		public string GroupAdminCount
		{
			get
			{
				return _groupAdminCount;
			}
			set
			{
				SetProperty(ref _groupAdminCount, value);
			}
		}
		public bool GroupAdminPresent
		{
			get
			{
				return GroupAdmins.Any();
			}
		}
		List<GroupUserDto> _groupTeachers = new List<GroupUserDto>();
		public List<GroupUserDto> GroupTeachers
		{
			get
			{
				return _groupTeachers;
			}
			set
			{
				SetProperty(ref _groupTeachers, value, () =>
				{
					RaisePropertyChanged(() => GroupTeachersPresent);
				});
			}
		}
		string _groupTeacherCount = "";
		public string GroupTeacherCount
		{
			get
			{
				return _groupTeacherCount;
			}
			set
			{
				SetProperty(ref _groupTeacherCount, value);
			}
		}

		public bool GroupTeachersPresent
		{
			get
			{
				return GroupTeachers.Any();
			}
		}
		/// <summary>
		/// Pending applicants; UpdateMembers removes entries one at a time as they are approved or
		/// rejected.
		/// </summary>
		ObservableRangeCollection<GroupUserDto> _membersToApprove = new ObservableRangeCollection<GroupUserDto>();
		public ObservableRangeCollection<GroupUserDto> MembersToApprove
		{
			set
			{
				SetProperty(ref _membersToApprove, value, () =>
				{
					RaisePropertyChanged(() => MembersForApprovalPresent);
				});
			}
			get
			{
				return _membersToApprove;
			}
		}
		public bool MembersForApprovalPresent
		{
			get
			{
				return MembersToApprove.Any();
			}
		}
		string _currentGroupName = "";
		public string CurrentGroupName
		{
			get
			{
				return _currentGroupName;
			}
			set
			{
				SetProperty(ref _currentGroupName, value);
			}
		}
		public string GroupCode
		{
			get
			{
				return _groupCode;
			}
			set
			{
				SetProperty(ref _groupCode, value);
			}
		}
		public bool IsClassGroup
		{
			get { return _isClassGroup; }
			set { SetProperty(ref _isClassGroup, value); }
		}
		#endregion
		public MyGroupDetailViewModel(IMyGroupsDetailAppService myGroupsDetailAppService, IApplicationContext applicationContext)
		{
			_myGroupsDetailAppService = myGroupsDetailAppService;
			_applicationContext = applicationContext;
		}
		/// <summary>
		/// Convert.ToInt64 returns 0 for null navigation data and throws for text that is not a
		/// number.
		/// </summary>
		public override Task InitializeAsync(object groupId)
		{
			PageAdded();
			_groupId = Convert.ToInt64(groupId);

			return Task.CompletedTask;
		}

		/// <summary>
		/// The student view is the only one that sets IsStudentOverview and fills Students instead
		/// of Members; the other three fill Members.
		/// </summary>
		Task GoToStudentDetailModal()
		{
			if (GroupStudentsPresent)
			{
				var studentDetailModel = new MyGroupUserDetailDto()
				{
					IsStudentOverview = true,
					Students = GroupStudents,
					Title = L.Localize("Students"),
					UserToGroupRelation = UserToGroupRelation.Student,
					GroupId = _groupId,
					IsClassGroup = IsClassGroup
				};

				return NavigationService.SetDetailPageAsync(typeof(MyGroupUsersView), studentDetailModel, true);
			}
			else
			{
				return Task.CompletedTask;
			}
		}
		Task GoToMembersDetailModal()
		{
			if (GroupMembersPresent)
			{
				// GroupMembers is an observable collection, so ToList copies it into the List that
				// Members expects.
				var membersDetailModel = new MyGroupUserDetailDto()
				{
					IsStudentOverview = false,
					Members = GroupMembers.ToList(),
					Title = L.Localize("Members"),
					UserToGroupRelation = UserToGroupRelation.Member,
					GroupId = _groupId,
					IsClassGroup = IsClassGroup
				};

				return NavigationService.SetDetailPageAsync(typeof(MyGroupUsersView), membersDetailModel, true);
			}
			else
			{
				return Task.CompletedTask;
			}
		}

		Task GoToAdminsDetailModal()
		{
			if (GroupAdminPresent)
			{
				var groupAdminDetailModel = new MyGroupUserDetailDto()
				{
					IsStudentOverview = false,
					Members = GroupAdmins,
					Title = L.Localize("GroupAdmins"),
					UserToGroupRelation = UserToGroupRelation.GroupAdmin,
					GroupId = _groupId,
					IsClassGroup = IsClassGroup
				};

				return NavigationService.SetDetailPageAsync(typeof(MyGroupUsersView), groupAdminDetailModel, true);
			}
			else
			{
				return Task.CompletedTask;
			}
		}

		Task GoToTeachersDetailModal()
		{
			if (GroupTeachersPresent)
			{
				var teacherDetailModel = new MyGroupUserDetailDto()
				{
					IsStudentOverview = false,
					Members = GroupTeachers,
					Title = L.Localize("GroupTeachers"),
					UserToGroupRelation = UserToGroupRelation.Teacher,
					GroupId = _groupId,
					IsClassGroup = IsClassGroup
				};

				return NavigationService.SetDetailPageAsync(typeof(MyGroupUsersView), teacherDetailModel, true);
			}
			else
			{
				return Task.CompletedTask;
			}
		}
		/// <summary>
		/// The edit screen gets only the group id, not the loaded data.
		/// </summary>
		Task GoToEditGroupScreen()
		{
			return NavigationService.SetDetailPageAsync(typeof(CreateGroupView), _groupId, true);
		}

		async Task CopyGroupCodeToClipboard()
		{
			// Copies the code from the last fetch; before any fetch GroupCode is still null.
			await Clipboard.SetTextAsync(GroupCode);

			UserDialogs.Instance.Toast(L.Localize("GroupCodeCopied"));
		}

		Task ApproveUser(GroupUserDto input)
		{
			return AssessUser(input, true);
		}
		Task RejectUser(GroupUserDto input)
		{
			return AssessUser(input, false);
		}
		/// <summary>
		/// Shared by approve and reject. Nothing is sent when the user cancels. After confirmation,
		/// the decision goes to the server, and only its success callback changes the local lists.
		/// </summary>
		async Task AssessUser(GroupUserDto input, bool isApproved)
		{
			var confirmDialogText = isApproved ? L.Localize("ApproveGroupApplication", input.FullName) : L.Localize("RejectGroupApplication", input.FullName);
			var confirmResult = await UserDialogs.Instance.ConfirmAsync(confirmDialogText, okText: L.Localize("Ok"), cancelText: L.Localize("cancel"));

			if (confirmResult)
			{
				var user = new MyGroupApproveDto()
				{
					IsApproved = isApproved,
					GroupId = _groupId,
					UserId = input.Id
				};

				// The service takes a batch of decisions, so a single decision is wrapped in a
				// one-element list.
				var users = new List<MyGroupApproveDto>
				{
					user
				};

				await WebRequestExecuter.Execute(() => _myGroupsDetailAppService.AssessInactiveUser(users), () =>
				{
					// The flag is set on the same object before UpdateMembers reads it to choose
					// whether the user joins GroupMembers.
					input.IsApproved = isApproved;
					UpdateMembers(input);
					return Task.CompletedTask;
				});

				// Sent after the request for both approvals and rejections, but never when the
				// dialog is cancelled.
				MessagingCenter.Send(this, MessagingCenterKeys.GroupNotificationsChanged);
			}
		}
		/// <summary>
		/// Remove matches by Equals, so nothing is removed unless the user is found in
		/// MembersToApprove. The user is added to members only when IsApproved is true; null counts
		/// as not approved. For example, approving with 3 members gives 4 members and a count of
		/// "4".
		/// </summary>
		void UpdateMembers(GroupUserDto user)
		{
			MembersToApprove.Remove(user);
			// Removing an item does not go through the setter, so the list and its presence flag
			// are raised here by hand.
			RaisePropertyChanged(() => MembersToApprove);
			RaisePropertyChanged(() => MembersForApprovalPresent);
			if (user.IsApproved.HasValue && user.IsApproved.Value)
			{
				GroupMembers.Add(user);
				RaisePropertyChanged(() => GroupMembers);
				GroupMemberCount = GroupMembers.Count.ToString();
				RaisePropertyChanged(() => GroupMemberCount);
			}

		}
		Task ShareGroupCode()
		{
			return SetBusyAsync(async () =>
			{
				// Builds the share text from the group code, the signed-in user's name and the
				// group name, in that argument order.
				var text = L.Localize("ShareGroupCodeText", GroupCode, _applicationContext.LoginInfo.User.Name, CurrentGroupName);

				await Share.RequestAsync(new ShareTextRequest()
				{
					Text = text
				});
			});
		}

		/// <summary>
		/// The lists for members, admins and teachers must not be null, because their Count is read
		/// to build the count strings. Members and pending applicants are wrapped in new observable
		/// collections so later in-place updates reach the view.
		/// </summary>
		Task FetchGroupData()
		{

			return SetBusyAsync(() =>
			{
				return WebRequestExecuter.Execute(() => _myGroupsDetailAppService.GetGroupForMyGroups(_groupId),
			groupData =>
			{
				CurrentGroupName = groupData.CurrentGroupName;
				IsClassGroup = groupData.IsClassGroup;
				GroupStudents = groupData.StudentData;
				StudentCount = groupData.StudentCount;
				GroupMembers = new ObservableRangeCollection<GroupUserDto>(groupData.MemberData);
				GroupMemberCount = groupData.MemberData.Count.ToString();
				GroupAdmins = groupData.GroupAdminData;
				GroupAdminCount = groupData.GroupAdminData.Count.ToString();
				GroupTeachers = groupData.TeacherData;
				GroupTeacherCount = groupData.TeacherData.Count.ToString();
				MembersToApprove = new ObservableRangeCollection<GroupUserDto>(groupData.MembersToApprove);
				GroupCode = groupData.GroupCode;
				return Task.CompletedTask;
			});
			});
		}

		async Task PageAppearingAsync()
		{
			await FetchGroupData();
		}
		async Task OpenPrintGroupCodeModal()
		{
			// When no one is logged in, an empty email is passed instead of reading from
			// LoginInfo.
			string userEmail = _applicationContext.LoginInfo != null ? _applicationContext.LoginInfo.User.EmailAddress : "";
			await ModalService.ShowModalAsync<PrintGroupCodeModalView>(new PrintGroupCodeModalDto() { GroupId = _groupId, UserEmail = userEmail });
		}

	}
}
