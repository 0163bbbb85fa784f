/*
 * Loads the user's groups and permission flags when the page initializes, then handles adding a
 * group and tapping a group. Adding offers a choice between creating and linking only to admins,
 * or to staff allowed to create groups. Everyone else goes straight to the link modal. Tapping
 * opens the group detail page, passing the group id, but only for an active group in which the
 * user is a teacher or group admin.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.MyGroups;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.Views;
using MvvmHelpers;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.MyGroups;
using Acr.UserDialogs;

namespace Ralvavik.Belnetix.ViewModels.MyGroups
{
	public class MyGroupsListViewModel : XamarinViewModel
	{
		#region private properties
		ICommand _addGroupCommand;
		ICommand _groupTappedCommand;
		ObservableRangeCollection<TeacherGroupsListModel> _groups = new ObservableRangeCollection<TeacherGroupsListModel>();
		/// <summary>
		/// All flags stay false until the metadata arrives, so AddGroup used before loading goes
		/// straight to linking.
		/// </summary>
		bool _isAdmin = false;
		bool _isStaff = false;
		bool _createGroupAllowed = false;
		readonly IMyGroupsListAppService _myGroupListAppService;
		#endregion

		#region Public Commands
		public ICommand AddGroupCommand =>
			_addGroupCommand ??= new AsyncCommandWithErrorTracking(AddGroup);

		public ICommand GroupTappedCommand =>
			_groupTappedCommand ??= new AsyncCommandWithErrorTracking<TeacherGroupsListModel>(GroupTapped);
		#endregion

		#region Public Properties
		public bool HasGroups
		{
			get
			{
				return Groups.Any();
			}
		}

		public ObservableRangeCollection<TeacherGroupsListModel> Groups
		{
			get
			{
				return _groups;
			}
			set
			{
				SetProperty(ref _groups, value, () =>
				{
					RaisePropertyChanged(() => HasGroups);
				});
			}
		}
		#endregion

		public MyGroupsListViewModel(IMyGroupsListAppService myGroupListAppService)
		{
			_myGroupListAppService = myGroupListAppService;
		}
		public override Task InitializeAsync(object navigationData)
		{
			return SetBusyAsync(async () =>
			{
				await WebRequestExecuter.Execute(() => _myGroupListAppService.GetMetadata(), result =>
				{
					this.Groups = new ObservableRangeCollection<TeacherGroupsListModel>();
					// The setter raises HasGroups, so the empty-list view updates together with
					// the mapped groups.
					this.Groups = ObjectMapper.Map<ObservableRangeCollection<TeacherGroupsListModel>>(result.Groups);

					_createGroupAllowed = result.AllowCreateGroup;
					_isAdmin = result.IsAdmin;
					_isStaff = result.IsStaff;
					return Task.CompletedTask;
				});
			});
		}

		async Task AddGroup()
		{
			// people need to have special permissions to create a new group
			// people can always link one
			if (_isAdmin || (_isStaff && _createGroupAllowed))
			{
				// user is allowed to create a group
				string[] options =
				{
					L.Localize("CreateNewGroup"),
					L.Localize("LinkNewGroup")
				};

				// The action sheet returns the chosen button text, which is compared against the
				// same localized strings. Cancel or a dismissed sheet matches neither option, so
				// nothing happens.
				var chosenOption = await UserDialogs.Instance.ActionSheetAsync(L.Localize("AddGroup"), L.Localize("Cancel"), null, null, options);

				if (chosenOption == L.Localize("CreateNewGroup"))
				{
					await NavigationService.SetDetailPageAsync(typeof(CreateGroupView));
				}
				else if (chosenOption == L.Localize("LinkNewGroup"))
				{
					await ModalService.ShowModalAsync<LinkChildView>(null);
				}
			}
			else
			{
				// user can only link a group
				await ModalService.ShowModalAsync<LinkChildView>(null);
			}
		}

		/// <summary>
		/// Both conditions must hold. For example, tapping an inactive group, or a group where the
		/// user is only a member, does nothing.
		/// </summary>
		Task GroupTapped(TeacherGroupsListModel group)
		{
			if (group.IsTeacherOrGroupAdmin && group.GroupIsActive)
				return NavigationService.SetDetailPageAsync(typeof(MyGroupDetailView), group.Id, true);
			return Task.CompletedTask;
		}
	}
}
