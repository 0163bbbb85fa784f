/*
 * Builds the list of navigation menu entries a user may see, for either the main menu or the sub
 * menu. GetAuthorizedMenuItems reads user flags from the application context's custom
 * configuration, then walks a freshly built item list. For non-admins it may first redirect each
 * main-menu item to a view chosen by registration status, and then it keeps only items whose
 * permission is absent or granted. The item properties build new objects on every read, so a
 * redirected ViewType affects only the list returned by that one call.
 */
using System.Collections.Generic;
using Abp.Dependency;
using MvvmHelpers;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.NavigationMenu;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Admin;
using Ralvavik.Belnetix.Views.Calendar;
using Ralvavik.Belnetix.Views.MeetingPlanner;
using Ralvavik.Belnetix.Views.Messages;
using Ralvavik.Belnetix.Views.MyGroups;
using Ralvavik.Belnetix.Views.Timeline;
using Ralvavik.Belnetix.Views.AbsenceReporter;
using Ralvavik.Belnetix.Views.Links;

namespace Ralvavik.Belnetix.Services.Navigation
{
    /// <summary>
    /// Holds no instance state; every call to GetAuthorizedMenuItems works only from its arguments
    /// and the current application context.
    /// </summary>
    public class MenuProvider : ISingletonDependency, IMenuProvider
    {
        /// <summary>
        /// Expression-bodied, so each read creates new NavigationMenuItem objects and re-reads the
        /// localized titles. The Contact entry has no RequiredPermissionName, so ApplyPermissions
        /// lists it for every user.
        /// </summary>
        private static IEnumerable<NavigationMenuItem> MainMenuItems => new[]
        {
            new NavigationMenuItem
            {
                Title = L.Localize("Timeline"),
                Icon = "md-timeline",
                ViewType = typeof(TimelineView),
                RequiredPermissionName = "Pages.Timeline",
            },

            new NavigationMenuItem
            {
                Title = L.Localize("Messages"),
                Icon = "md-chat",
                ViewType = typeof(MessageListView),
                RequiredPermissionName = "Pages.Messages",
            },

            new NavigationMenuItem
            {
                Title = L.Localize("Meetings"),
                Icon = "md-forum",
                ViewType = typeof(MeetingPlannerListView),
                RequiredPermissionName = "Pages.MeetingPlanner",
            },

            new NavigationMenuItem
            {
                Title = L.Localize("Calendar"),
                Icon = "md-event",
                ViewType = typeof(CalendarListView),
                RequiredPermissionName = "Pages.Calendar",
            },

            new NavigationMenuItem
            {
                Title = L.Localize("AbsenceReporter"),
                Icon = "md-accessibility",
                ViewType = typeof(AbsenceReporterListView),
                RequiredPermissionName = "Pages.AbsenceReporter",
            },

            new NavigationMenuItem
            {
                Title = L.Localize("Links"),
                Icon = "md-link",
                ViewType = typeof(LinksView),
                RequiredPermissionName = "Pages.Links",
            },
            new NavigationMenuItem
            {
                Title = L.Localize("Contact"),
                Icon = "md-call",
                ViewType = typeof(ContactView)
            },
            new NavigationMenuItem
            {
                Title = L.Localize("Yearbook"),
                Icon = "md-collections",
                ViewType = typeof(YearbookView),
                RequiredPermissionName = "Pages.Yearbook",
            }
        };

        /// <summary>
        /// Groups, Accounts and MySettings carry no RequiredPermissionName and so are listed for
        /// every user; Accounts also has no ViewType, which stays null.
        /// </summary>
        private static IEnumerable<NavigationMenuItem> SubMenuItems => new[]
        {
            new NavigationMenuItem
            {
                Title = L.Localize("Administration"),
                Icon = "md-settings-applications",
                ViewType = typeof(AdminListView),
                RequiredPermissionName = "Pages.Administration.Settings",
            },

            new NavigationMenuItem
            {
                Title = L.Localize("Groups"),
                Icon = "md-group",
                ViewType = typeof(MyGroupsListView),
            },

            new NavigationMenuItem
            {
                Title = L.Localize("Accounts"),
                Icon = "md-account-circle",
            },

            new NavigationMenuItem
            {
                Title = L.Localize("Support"),
                Icon = "md-feedback",
                ViewType = typeof(FeedbackView),
                RequiredPermissionName = "Pages.Feedback",
            },

            new NavigationMenuItem
            {
                Title = L.Localize("MySettings"),
                Icon = "md-settings",
                ViewType = typeof(MySettingsView),
            }
        };

        /// <summary>
        /// The result keeps the order of the item array. If grantedPermissions is null, only items
        /// with no required permission are returned.
        /// </summary>
        public ObservableRangeCollection<NavigationMenuItem> GetAuthorizedMenuItems(Dictionary<string, string> grantedPermissions, bool isMainMenu)
        {
            var applicationContext = DependencyResolver.Resolve<IApplicationContext>();
            // Custom is cast to a string-keyed dictionary; a missing key or a null value gives
            // string.Empty, and an empty status turns off the registration-status redirect below.
            var registrationStatus = ((Dictionary<string, object>)applicationContext.Configuration.Custom).ContainsKey("RegistrationStatus") ? ((Dictionary<string, object>)applicationContext.Configuration.Custom)["RegistrationStatus"]?.ToString() ?? string.Empty : string.Empty;
            // Each flag is false when its key is missing or its value is null; the value is
            // unboxed through bool?, so it is expected to hold a bool.
            var isMemberOfAGroup = ((Dictionary<string, object>)applicationContext.Configuration.Custom).ContainsKey("IsMemberOfAGroup") && (((bool?)((Dictionary<string, object>)applicationContext.Configuration.Custom)["IsMemberOfAGroup"]) ?? false);
            var isAdmin = ((Dictionary<string, object>)applicationContext.Configuration.Custom).ContainsKey("IsAdmin") && (((bool?)((Dictionary<string, object>)applicationContext.Configuration.Custom)["IsAdmin"]) ?? false);
            var isStaff = ((Dictionary<string, object>)applicationContext.Configuration.Custom).ContainsKey("IsStaff") && (((bool?)((Dictionary<string, object>)applicationContext.Configuration.Custom)["IsStaff"]) ?? false);
            var canCreateGroups = ((Dictionary<string, object>)applicationContext.Configuration.Custom).ContainsKey("AllowCreateGroup") && (((bool?)((Dictionary<string, object>)applicationContext.Configuration.Custom)["AllowCreateGroup"]) ?? false);

            var authorizedMenuItems = new ObservableRangeCollection<NavigationMenuItem>();

            foreach (var menuItem in isMainMenu ? MainMenuItems : SubMenuItems)
            {

                // Redirects only for non-admins with a known status and only while building the
                // main menu; sub-menu items keep their views. Example: a non-admin with status
                // "Pending" gets HoldOnView on every main item, Contact included.
                if (isAdmin == false && registrationStatus != string.Empty && isMainMenu == true)
                {
                    // Group creation counts only for staff: a non-staff user with AllowCreateGroup
                    // true and no group gets NotGroupMemberView, not WelcomeCreateGroupView.
                    ApplyRegistrationStatus(menuItem, registrationStatus, isMemberOfAGroup, canCreateGroups && isStaff);
                }

                // The permission filter runs after the redirect, so a redirected item is still
                // dropped if its permission is not granted.
                ApplyPermissions(menuItem, authorizedMenuItems, grantedPermissions);
            }

            return authorizedMenuItems;
        }

        /// <summary>
        /// Checks run in order and the first match wins. "Accepted" or "NoSelfRegistration" without
        /// group membership picks WelcomeCreateGroupView when the user may create groups and
        /// NotGroupMemberView otherwise. A group member with one of those statuses, or any other
        /// unmatched status string, keeps the original view. string.Equals here is ordinal and
        /// case-sensitive.
        /// </summary>
        private void ApplyRegistrationStatus(NavigationMenuItem menuItem, string registrationStatus, bool isMemberOfAGroup, bool canCreateGroups)
        {
            if ((registrationStatus.Equals("Accepted") || registrationStatus.Equals("NoSelfRegistration")) && isMemberOfAGroup == false && canCreateGroups)
            {
                menuItem.ViewType = typeof(WelcomeCreateGroupView);
            }
            else if ((registrationStatus.Equals("Accepted") || registrationStatus.Equals("NoSelfRegistration")) && isMemberOfAGroup == false)
            {
                menuItem.ViewType = typeof(NotGroupMemberView);
            }
            else if (registrationStatus.Equals("Declined"))
            {
                menuItem.ViewType = typeof(RejectedGroupMemberView);
            }
            else if (registrationStatus.Equals("Pending"))
            {
                menuItem.ViewType = typeof(HoldOnView);
            }
        }


        /// <summary>
        /// Only the presence of the permission name as a key matters; the dictionary value is never
        /// read.
        /// </summary>
        private static void ApplyPermissions(NavigationMenuItem menuItem, ObservableRangeCollection<NavigationMenuItem> authorizedMenuItems, Dictionary<string, string> grantedPermissions)
        {
            if (menuItem.RequiredPermissionName == null)
            {
                authorizedMenuItems.Add(menuItem);
            }
            else if (grantedPermissions != null && grantedPermissions.ContainsKey(menuItem.RequiredPermissionName))
            {
                authorizedMenuItems.Add(menuItem);
            }
        }
    }

}
