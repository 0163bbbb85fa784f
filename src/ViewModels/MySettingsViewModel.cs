/*
 * Builds the settings menu from a fixed list of five entries, then adds extra entries only when
 * the user has a permission, the privacy feature is on, or the server reports a need. Each
 * conditional entry is placed by finding an anchor entry by its view type, so the base list must
 * be built before any of them runs and the anchors must stay in it. Tapping an entry either
 * navigates to its view type with its navigation parameter or, for an entry without a view type,
 * runs its command.
 */
#region

using MvvmHelpers;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Web.Models.AbpUserConfiguration;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Groups;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.MySettings;
using Ralvavik.Belnetix.PlusAccount;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Services.Permission;
using Ralvavik.Belnetix.Users;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.MyGroups;
using Ralvavik.Belnetix.Views.NotificationSettings;
using Ralvavik.Belnetix.Views.Organizations;
using Ralvavik.Belnetix.Views.PlusAccount;

#endregion

namespace Ralvavik.Belnetix.ViewModels;

public class MySettingsViewModel : XamarinViewModel
{
    private readonly IApplicationContext _applicationContext;
    private readonly IPlusAccountAppService _plusAccountAppService;
    private readonly IPermissionService _permissionService;
    private readonly IUserListAppService _userListAppService;
    private readonly IGroupListAppService _groupListAppService;
    /// <summary>
    /// Both commands are created on first read and cached, so the plus-account entry holds the same
    /// instance that GoToMyPlusAccountCommand returns.
    /// </summary>
    private ICommand _menuItemClickedCommand, _goToMyPlusAccountCommand;

    /// <summary>
    /// Starts empty so bindings have a non-null collection before InitializeAsync replaces it.
    /// </summary>
    private ObservableRangeCollection<MySettingsModel> _mySettingsMenuItems =
        new ObservableRangeCollection<MySettingsModel>();

    public ICommand MenuItemClickedCommand => _menuItemClickedCommand ??=
        new AsyncCommandWithErrorTracking<MySettingsModel>(MenuItemClicked);

    public ICommand GoToMyPlusAccountCommand => _goToMyPlusAccountCommand ??=
        new AsyncCommandWithErrorTracking(GoToMyPlusAccount);

    public ObservableRangeCollection<MySettingsModel> MySettingsMenuItems
    {
        get => _mySettingsMenuItems;
        set => SetProperty(ref _mySettingsMenuItems, value);
    }

    public MySettingsViewModel(IApplicationContext applicationContext, IPlusAccountAppService plusAccountAppService,
        IUserListAppService userListAppService, IPermissionService permissionService, IGroupListAppService groupListAppService)
    {
        _applicationContext = applicationContext;
        _plusAccountAppService = plusAccountAppService;
        _userListAppService = userListAppService;
        _permissionService = permissionService;
        _groupListAppService = groupListAppService;
    }

    public override async Task InitializeAsync(object navigationData)
    {
        // Order matters, and each step is awaited so only one changes the list at a time. With
        // every condition true, the base [Profile, Children, ChangePassword, Notifications, About]
        // becomes [Profile, Children, UsersToAssess, ChangePassword, Privacy, Notifications,
        // About, PlusAccount]. GroupsToAssess then goes after Notifications, before About. The
        // plus-account entry is appended, so it ends after About, while the others follow their
        // anchors wherever those have moved.
        GetMySettingsMenuItems();
        await AddAssessUsersToMySettings();
        await AddedPrivacyToMySettings();
        await AddPlusAccountToMySettings();
        await AddAssessGroupsToMySettings();
    }

    private Task MenuItemClicked(MySettingsModel clickedMenuItem)
    {
        // Only the plus-account entry has a command and no view type. Its command is executed
        // without awaiting, because ICommand.Execute returns void, and a completed task is
        // returned at once.
        if (clickedMenuItem.ViewType == null && clickedMenuItem.ActionCommand.CanExecute(clickedMenuItem.NavigationParameter))
        {
            clickedMenuItem.ActionCommand.Execute(clickedMenuItem.NavigationParameter);
        }
        else
        {
            // Every entry from the base list, plus the assess and privacy entries, takes this
            // branch and passes its NavigationParameter to the detail page.
            return NavigationService.SetDetailPageAsync(clickedMenuItem.ViewType, clickedMenuItem.NavigationParameter, true);
        }

        return Task.CompletedTask;
    }

    private async Task GoToMyPlusAccount()
    {
        await ModalService.ShowModalAsync<MyPlusAccountModalView>(null);
    }

    private void GetMySettingsMenuItems()
    {
        var template = new ObservableRangeCollection<MySettingsModel>
        {
            new MySettingsModel
            {
                Title = L.Localize("MyProfile"),
                Icon = "md-person",
                ViewType = typeof(EditUserProfileView)
            },
            new MySettingsModel
            {
                Title = L.Localize("MyChildren"),
                Icon = "md-people",
                ViewType = typeof(MyChildrenView)
            },
            new MySettingsModel
            {
                Title = L.Localize("ChangePassword"),
                Icon = "md-lock",
                ViewType = typeof(ChangePasswordView)
            },
            new MySettingsModel
            {
                Title = L.Localize("MyNotificationSettings"),
                Icon = "md-notifications",
                ViewType = typeof(NotificationSettingsView)
            },
            new MySettingsModel
            {
                Title = L.Localize("About"),
                Icon = "md-info",
                ViewType = typeof(AboutView)
            }
        };
        // A fresh collection is built on each call and set through the property, raising one
        // change notification. Later steps insert into this same instance, so a repeated
        // InitializeAsync starts from the base list instead of duplicating entries.
        MySettingsMenuItems = template;
    }

    private Task AddAssessUsersToMySettings()
    {
        return SetBusyAsync(() =>
        {
            // The same group administration permission gates both the users-to-assess and the
            // groups-to-assess entries.
            if (_permissionService.HasPermission("Pages.Administration.Groups"))
            {
                return WebRequestExecuter.Execute(() => _userListAppService.GetPendingSelfRegisteredUsers(), result =>
                {
                    // The fetched pending users are copied into a collection that travels to the
                    // assess view as its navigation parameter. An empty result adds no entry.
                    var usersToAssess = new ObservableRangeCollection<PendingSelfRegisteredUserListDto>(result);

                    if (usersToAssess.Any())
                    {
                        // First throws if no entry has MyChildrenView as its view type, so
                        // removing that entry from the base list breaks this step.
                        var index = MySettingsMenuItems.IndexOf(
                            MySettingsMenuItems.First(i => i.ViewType == typeof(MyChildrenView)));
                        MySettingsMenuItems.Insert(index + 1,
                            new MySettingsModel
                            {
                                Title = L.Localize("UsersToAssess"),
                                Icon = "md-group-add",
                                ViewType = typeof(OrganizationsAssessCreateUserView),
                                NavigationParameter = usersToAssess
                            });
                    }

                    return Task.CompletedTask;
                });
            }

            return Task.CompletedTask;
        });
    }

    private Task AddedPrivacyToMySettings() =>
        SetBusyAsync(() =>
        {
            // Without the feature key, or when its value is anything but the exact string "true",
            // no privacy entry is added.
            if (!_applicationContext.Configuration.Features.AllFeatures.TryGetValue("App.PrivacyFeature",
                    out var privacyFeature))
            {
                return Task.CompletedTask;
            }

            if (privacyFeature.Value == "true")
            {
                var index = MySettingsMenuItems.IndexOf(
                    MySettingsMenuItems.First(i => i.ViewType == typeof(ChangePasswordView)));

                MySettingsMenuItems.Insert(index + 1,
                    new MySettingsModel
                    {
                        Title = L.Localize("MyPrivacySettings"),
                        Icon = "md-security",
                        ViewType = typeof(PrivacySettingsView),
                        NavigationParameter = _applicationContext.LoginInfo.User.Id
                    });
            }

            return Task.CompletedTask;
        });

    /// <summary>
    /// Asks the server whether the user needs a plus account and, if so, appends an entry whose
    /// command opens the plus-account modal rather than navigating.
    /// </summary>
    private Task AddPlusAccountToMySettings()
    {
        return SetBusyAsync(() =>
            WebRequestExecuter.Execute(() => _plusAccountAppService.GetDoesUserNeedPlusAccount(), result =>
            {
                if (result)
                {
                    MySettingsMenuItems.Add(new MySettingsModel
                    {
                        Title = L.Localize("MyPlusAccount"),
                        Icon = "md-person-add",
                        ActionCommand = GoToMyPlusAccountCommand
                    });
                }

                return Task.CompletedTask;
            }));
    }

    private Task AddAssessGroupsToMySettings()
    {
        return SetBusyAsync(() =>
        {
            if (_permissionService.HasPermission("Pages.Administration.Groups"))
            {
                return WebRequestExecuter.Execute(() => _groupListAppService.GetInactiveGroups(), result =>
                {
                    var groupsToAssess = new ObservableRangeCollection<InactiveGroupListDto>(result);

                    if (groupsToAssess.Any())
                    {
                        // Anchored to NotificationSettingsView by type, so it still lands right
                        // after that entry even after earlier steps inserted items above it.
                        var index = MySettingsMenuItems.IndexOf(
                            MySettingsMenuItems.First(i => i.ViewType == typeof(NotificationSettingsView)));
                        MySettingsMenuItems.Insert(index + 1,
                            new MySettingsModel
                            {
                                Title = L.Localize("GroupsToAssess"),
                                Icon = "md-group-add",
                                ViewType = typeof(AssessCreateGroupView),
                                NavigationParameter = groupsToAssess
                            });
                    }

                    return Task.CompletedTask;
                });
            }

            return Task.CompletedTask;
        });
    }
}
