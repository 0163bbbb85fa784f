/*
 * Drives a create-or-edit form for a group. InitializeAsync takes an optional group id, switches
 * between create and edit mode, and loads the selectable group types, school years and current
 * name from the list service. Tapping a group type runs GroupTypeSelected, which also preselects a
 * school year, and checkbox changes re-evaluate IsValid. Saving reads the single selected type and
 * year and posts them with the name. It then refreshes the user's registration info and menu,
 * opens the groups list and, when the returned group is active, its detail page. In edit mode the
 * group code can be regenerated after a confirmation.
 */
using Abp.Application.Services.Dto;
using Abp.Extensions;
using Acr.UserDialogs;
using AsyncAwaitBestPractices.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.MyGroups;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Services.Mixpanel;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.MyGroups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralvavik.Belnetix.ViewModels.MyGroups
{
    public class CreateGroupViewModel : XamarinViewModel
    {
        private readonly IMyGroupsListAppService _myGroupsListAppService;
        private readonly IMixpanelService _mixpanelService;
        private readonly AccountService _accountService;
        private readonly ApiClient.IApplicationContext _applicationContext;
        private readonly IMyGroupsDetailAppService _myGroupsDetailAppService;

        /// <summary>
        /// Commands are created on first get and cached in the backing fields below, so bindings
        /// always receive the same instance.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ??= new AsyncCommandWithErrorTracking(CreateGroup);
        public ICommand CheckedChangedCommand => _checkedChangedCommand ??= new Command(CheckedChanged);

        public ICommand OpenHelpScoutCommand => _openHelpScoutCommand ??= new AsyncCommandWithErrorTracking(OpenHelpScout);
        public ICommand RefreshGroupCodeCommand => _refreshGroupCodeCommand ??= new AsyncCommandWithErrorTracking(RefreshGroupCode);

        public ICommand GroupTypeTappedCommand => _groupTypeTappedCommand ??= new AsyncCommand<GroupTypeModel>(GroupTypeTapped);

        private ICommand _saveCommand;
        private ICommand _checkedChangedCommand;
        private ICommand _openHelpScoutCommand;
        private ICommand _refreshGroupCodeCommand;
        private ICommand _groupTypeTappedCommand;

        private bool _isEdit;
        private long? _groupId;

        /// <summary>
        /// The header shows the group name while editing and a localized create title otherwise.
        /// </summary>
        public string CreateNewGroupTitle => IsEdit ? Name : L.Localize("CreateNewGroup");

        public bool IsEdit
        {
            get => _isEdit;
            // The button text and title both derive from IsEdit, so they are re-raised whenever it
            // changes.
            set => SetProperty(ref _isEdit, value, () =>
            {
                RaisePropertyChanged(() => SaveButtonText);
                RaisePropertyChanged(() => CreateNewGroupTitle);
            });
        }

        /// <summary>
        /// True only with a non-blank name and at least one selected group type and school year;
        /// CreateGroup additionally requires exactly one of each.
        /// </summary>
        public bool IsValid => !Name.IsNullOrWhiteSpace() && GroupTypes.Any(s => s.IsSelected) &&
                               Schoolyears.Any(s => s.IsSelected);

        private string _name;
        public string Name
        {
            get => _name;
            // Each name change re-raises IsValid so the save state follows typing.
            set => SetProperty(ref _name, value, () => { RaisePropertyChanged(() => IsValid); });
        }

        private MvvmHelpers.ObservableRangeCollection<SchoolYearModel> _schoolyears = new MvvmHelpers.ObservableRangeCollection<SchoolYearModel>();
        public MvvmHelpers.ObservableRangeCollection<SchoolYearModel> Schoolyears
        {
            get => _schoolyears;
            set => SetProperty(ref _schoolyears, value);
        }

        private ObservableCollection<GroupTypeModel> _groupTypes = new ObservableCollection<GroupTypeModel>();
        public ObservableCollection<GroupTypeModel> GroupTypes
        {
            get => _groupTypes;
            set => SetProperty(ref _groupTypes, value);
        }

        public string SaveButtonText => IsEdit ? L.Localize("Save") : L.Localize("Create");

        public CreateGroupViewModel(
            IMyGroupsListAppService myGroupsListAppService,
            ApiClient.IApplicationContext applicationContext,
            IMyGroupsDetailAppService myGroupsDetailAppService,
            IMixpanelService mixpanelService,
            AccountService accountService)
        {
            _myGroupsListAppService = myGroupsListAppService;
            _myGroupsDetailAppService = myGroupsDetailAppService;
            _mixpanelService = mixpanelService;
            _accountService = accountService;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// The navigation parameter must be null or a boxed long, otherwise the cast throws
        /// InvalidCastException; null means create mode and is also what the metadata request
        /// receives.
        /// </summary>
        public override Task InitializeAsync(object groupId)
        {
            _groupId = (long?)groupId;

            IsEdit = _groupId.HasValue;

            // Inside SetBusyAsync, the metadata replaces both collections wholesale and sets Name,
            // which in turn re-raises IsValid.
            return SetBusyAsync(async () => await WebRequestExecuter.Execute(async () => await _myGroupsListAppService.GetCreateGroupMetadata(new EntityDto<long?>(_groupId)), result =>
            {
                GroupTypes = ObjectMapper.Map<ObservableCollection<GroupTypeModel>>(result.GroupTypes);
                Schoolyears = ObjectMapper.Map<MvvmHelpers.ObservableRangeCollection<SchoolYearModel>>(result.Schoolyears);
                Name = result.GroupName;
                return Task.CompletedTask;
            }));
        }


        /// <summary>
        /// The view model does not subscribe to item IsSelected changes, so this command raises
        /// IsValid when a checkbox toggles.
        /// </summary>
        private void CheckedChanged()
        {
            RaisePropertyChanged(() => IsValid);
        }

        private Task GroupTypeTapped(GroupTypeModel groupType)
        {
            return GroupTypeSelected(groupType);
        }

        private Task CreateGroup()
        {
            return SetBusyAsync(async () =>
            {
                // Single throws InvalidOperationException if zero or more than one item is
                // selected.
                var selectedSchoolyear = Schoolyears.Single(gt => gt.IsSelected);
                var selectedGroupType = GroupTypes.Single(gt => gt.IsSelected);

                // A non-numeric Value string makes Int32.Parse throw FormatException.
                var schoolyearId = Int32.Parse(selectedSchoolyear.Value);
                var groupType = Int32.Parse(selectedGroupType.Value);

                // The pairing of group type 1 with school year -1 is refused with a localized
                // alert, and nothing is sent.
                if (groupType == 1 && schoolyearId == -1)
                {
                    await UserDialogs.Instance.AlertAsync(L.Localize("ClassMustHaveSchoolyear"));
                    return;
                }

                // Id is _groupId: null in create mode and the edited group's id in edit mode.
                var group = new CreateOrUpdateGroupInput
                {
                    Id = _groupId,
                    GroupType = groupType,
                    Name = Name,
                    SchoolyearId = schoolyearId,
                };

                // The analytics event carries the display texts of the chosen options and is
                // started before the request without being awaited.
                _mixpanelService.TrackAsync("Create group", _applicationContext.LoginInfo.User.Id, new
                {
                    SchoolyearDisplayText = selectedSchoolyear.DisplayText,
                    GroupTypeDisplayText = selectedGroupType.DisplayText
                });

                // On success the registration info is refreshed and the menu rebuilt before
                // navigating. The list page is always set first, and the detail page is opened for
                // the returned id only when the group is active. Errors are shown as dialogs.
                await WebRequestExecuter.Execute(async () => await _myGroupsListAppService.CreateGroup(group), async result =>
                {
                    await UserConfigurationManager.UpdateUserRegistrationInfo();
                    _accountService.MenuChanged();

                    await NavigationService.SetDetailPageAsync(typeof(MyGroupsListView));
                    if (result.IsActive)
                    {
                        await NavigationService.SetDetailPageAsync(typeof(MyGroupDetailView), result.Id, true);
                    }
                }, showErrorsDialogs: true);
            });
        }

        private async Task RefreshGroupCode()
        {
            // The user must confirm before any network call; cancelling ends the method.
            var confirm = await UserDialogs.Instance.ConfirmAsync(L.Localize("RefreshGroupCodeWarning"), null, L.Localize("Ok"),
                L.Localize("cancel"));

            if (confirm)
            {
                // In create mode there is no group id yet, so nothing is requested even after
                // confirming.
                if (_groupId == null)
                {
                    return;
                }

                // The returned value is discarded; only a toast reports success.
                await WebRequestExecuter.Execute(async () => await _myGroupsDetailAppService.GetNewGroupCode((long)_groupId), _ =>
                {
                    UserDialogs.Instance.Toast(L.Localize("GroupCodeRefreshed"));
                    return Task.CompletedTask;
                });
            }
        }

        private Task OpenHelpScout()
        {
            // Opens the help article about group types in the system browser.
            return Browser.OpenAsync(new Uri("https://help.example/article/492-wat-is-het-verschil-tussen-het-groepstype-standaard-en-klas"));
        }

        /// <summary>
        /// Group types are single-choice: all are cleared, then the tapped one is set. "Regular"
        /// selects only the last school year and "Class" only the first. Any other display text
        /// leaves school years as they are.
        /// </summary>
        private Task GroupTypeSelected(GroupTypeModel groupType)
        {
            GroupTypes.ForEach(x => x.IsSelected = false);
            groupType.IsSelected = true;

            if (Schoolyears.Any())
            {
                switch (groupType.DisplayText)
                {
                    case "Regular":
                        Schoolyears.ForEach(x => x.IsSelected = x == Schoolyears.Last());
                        break;
                    case "Class":
                        Schoolyears.ForEach(x => x.IsSelected = x == Schoolyears.First());
                        break;
                }
            }

            // Items were changed in place rather than replaced, so the collection properties are
            // re-raised to make bindings re-read them.
            RaisePropertyChanged(() => GroupTypes);
            RaisePropertyChanged(() => Schoolyears);

            return Task.CompletedTask;
        }
    }
}
