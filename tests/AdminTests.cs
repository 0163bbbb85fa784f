/*
 * End-to-end xUnit tests drive the administrator and school-registration screens through their
 * view models and Xamarin.Forms views, then check the results in the Store that the shared
 * AppFixture exposes. Each test seeds its own schools, users or organizations straight into the
 * Store and then signs in or starts the app through the fixture. It runs commands with
 * _fixture.Run and waits on the top page with _fixture.Until before it reads the next view model.
 * One fixture serves every test in the App collection, so the Store and the running app carry over
 * from test to test. Unique codes cut from new GUIDs keep the seeded schools and organizations
 * from colliding, and settings are read back as the strings the Store holds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.ViewModels.Admin;
using Ralvavik.Belnetix.ViewModels.Onboarding;
using Ralvavik.Belnetix.ViewModels.Organizations;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Admin;
using Ralvavik.Belnetix.Views.Onboarding;
using Ralvavik.Belnetix.Views.Organizations;
using Ralvavik.Belnetix.Views.Timeline;
using StandIn.Server;
using Xamarin.Forms;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection share one AppFixture instance and never run in parallel,
    /// so two tests never drive the single app's navigation at the same time.
    /// </summary>
    [Collection("App")]
    public class AdminTests
    {
        /// <summary>
        /// The keys come from CustomerSettingsAppService, so the tests read and write under the
        /// same keys the service uses.
        /// </summary>
        private const string CreateGroup = CustomerSettingsAppService.CreateGroupSetting;
        private const string DirectAccess = CustomerSettingsAppService.DirectAccessSetting;
        private readonly AppFixture _fixture;

        public AdminTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Every test reaches the Store through the shared fixture, so anything a test adds stays
        /// for later tests.
        /// </summary>
        private Store Store => _fixture.Store;

        /// <summary>A school of the test's own with an administrator, so no other test's school changes.</summary>
        private Tenant NewSchool()
        {
            // Eight hex characters from a new GUID make it unlikely that a tenancy code repeats
            // among the tests sharing the Store.
            var code = "s" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The id is one above the highest existing tenant id, so it cannot clash with a tenant
            // that is already there; unlike user ids, it does not come from Store.NextId.
            var tenant = new Tenant { Id = Store.Tenants.Max(t => t.Id) + 1, TenancyName = code, Name = "School " + code };
            Store.Tenants.Add(tenant);
            // The e-mail domain reuses the school code, and the last test relies on this to put
            // the same address into a second school.
            Store.Users.Add(new User { Id = Store.NextId(), TenantId = tenant.Id, UserName = "admin", Name = "Ada", Surname = "Admin", EmailAddress = "ada@" + code + ".test", Password = "Admin123!", Roles = { "Admin" } });
            return tenant;
        }

        /// <summary>
        /// Returns the stored string for the tenant's setting, which the tests compare with the
        /// text the save path writes.
        /// </summary>
        private string Setting(Tenant tenant, string name) => Store.Setting(tenant.Id, name);

        /// <summary>Staff registers: picks the organization type, searches and picks the only hit.</summary>
        private async Task<OrganizationsCreateUserViewModel> PickOrganizationAsync(string type, string filter)
        {
            // Starts the app and goes from the login screen into staff registration, where the
            // organization type picker lives.
            await _fixture.StartAppAsync();
            var login = _fixture.ViewModel<LoginViewModel>();
            await _fixture.Run(login.GoToStaffLoginViewCommand);
            await _fixture.Run(login.RegisterDialogCommand);
            var create = _fixture.ViewModel<OrganizationsCreateUserViewModel>();
            var picker = _fixture.Top.FindByName<Picker>("OrganizationTypePicker");
            // IndexOf gives -1 when the type text is not among the items, and that leaves the
            // picker with nothing selected.
            picker.SelectedIndex = picker.Items.IndexOf(type);
            // The command gets a FocusEventArgs that names the picker with isFocused false, as an
            // unfocus event would carry.
            await _fixture.Run(create.PickerChangedCommand, new FocusEventArgs(picker, false));

            var search = _fixture.ViewModel<OrganizationsSearchModalViewModel>();
            var bar = _fixture.Top.FindByName<SearchBar>("OrganizationSearchBar");
            bar.Text = filter;
            await _fixture.Run(search.SearchCommand, new FocusEventArgs(bar, false));
            // Assert.Single fails unless the filter yields exactly one result, so callers must
            // pass a name that is unique among the Store's organizations.
            await _fixture.Run(search.OrganizationSelectedCommand, Assert.Single(search.SearchOrganizations));
            // The caller waits for the next page itself: the tests below expect a new-school page
            // for an organization with no tenant and a join page for one linked to a tenant.
            return create;
        }

        [Fact]
        public async Task The_onboarding_settings_load_as_one_flag_each_and_save_the_three_ways()
        {
            var school = NewSchool();
            // Settings are stored as the enum's integer value in text, so the admin screen must
            // turn Assessment and Reject back into one checked flag each.
            school.Settings[CreateGroup] = ((int)OnboardingCreateGroupEnum.Assessment).ToString();
            school.Settings[DirectAccess] = ((int)OnboardingDirectAccessEnum.Reject).ToString();
            await _fixture.SignInAsync(school.TenancyName, "admin", "Admin123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);

            await _fixture.OpenFromMenuAsync(typeof(AdminListView));
            var settings = _fixture.ViewModel<AdminListViewModel>();
            // Each setting shows as three flags in the order Allowed, Assessment, Reject, and
            // exactly one is expected to be set after loading.
            Assert.Equal(new[] { false, true, false }, new[] { settings.AllowCreateGroupChecked, settings.AllowCreateGroupWithAssessmentChecked, settings.RejectCreateGroupChecked });
            Assert.Equal(new[] { false, false, true }, new[] { settings.AllowDirectAccessWithDomainChecked, settings.AllowAccessWithAssessmentChecked, settings.RejectDirectAccessChecked });

            // Direct access needs a domain before Save can be tapped; Allowed wins over Assessment.
            settings.RejectDirectAccessChecked = false;
            settings.AllowDirectAccessWithDomainChecked = true;
            // The domain option is ticked while SchoolDomain is still empty, so Save stays
            // disabled.
            Assert.True(settings.SaveButtonDisabled);
            settings.SchoolDomain = school.TenancyName + ".test";
            // AllowCreateGroupWithAssessmentChecked is still true from loading, so ticking Allowed
            // as well checks which of the two gets saved.
            settings.AllowCreateGroupChecked = true;
            Assert.False(settings.SaveButtonDisabled);
            await _fixture.Run(settings.SaveSettingsCommand);
            Assert.True(_fixture.Saw("SavedSuccessfully"));
            // Both settings are expected to be saved as "0", the value the Allowed choice writes,
            // and the domain goes under its own key.
            Assert.Equal("0", Setting(school, CreateGroup));
            Assert.Equal("0", Setting(school, DirectAccess));
            Assert.Equal(school.TenancyName + ".test", Setting(school, CustomerSettingsAppService.SchoolDomainSetting));

            // Nothing ticked saves Reject for group creation and Assessment for direct access.
            settings.AllowCreateGroupChecked = settings.AllowCreateGroupWithAssessmentChecked = settings.AllowDirectAccessWithDomainChecked = false;
            await _fixture.Run(settings.SaveSettingsCommand);
            // The test leaves for the timeline and reopens the admin screen, so the flags it
            // checks come from what was saved and not from the old view model.
            await _fixture.OpenFromMenuAsync(typeof(TimelineView));
            await _fixture.OpenFromMenuAsync(typeof(AdminListView));
            settings = _fixture.ViewModel<AdminListViewModel>();
            Assert.True(settings.RejectCreateGroupChecked && !settings.AllowCreateGroupChecked && !settings.AllowCreateGroupWithAssessmentChecked);
            Assert.True(settings.AllowAccessWithAssessmentChecked && !settings.AllowDirectAccessWithDomainChecked && !settings.RejectDirectAccessChecked);
        }

        [Fact]
        public async Task The_first_administrator_goes_through_the_onboarding_steps()
        {
            var school = NewSchool();
            await _fixture.SignInAsync(school.TenancyName, "admin", "Admin123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);

            // Nothing in the app opens this screen; its view model implies a modal over the signed-in app.
            await _fixture.Menu.ModalService.ShowModalAsync<OnboardingFirstAdminView>(null);
            var steps = _fixture.ViewModel<OnboardingFirstAdminViewModel>();
            // GoToSettingsCommand is run with Execute and checked right away, so the step changes
            // without any awaited work.
            Assert.True(steps.ShowWelcomeScreen);
            steps.GoToSettingsCommand.Execute(null);
            Assert.True(steps.ShowAccessForColleagues && !steps.ShowWelcomeScreen);
            steps.AllowDirectAccessWithDomainChecked = true;
            // Ticking the domain option while the domain is still empty keeps Next disabled.
            Assert.False(steps.DirectAccessNextButtonEnabled);
            steps.SchoolDomain = "school.test";
            // Saving writes the direct-access setting at once and moves on to the group step.
            await _fixture.Run(steps.SaveDirectAccessSettingCommand);
            Assert.True(steps.ShowCreateGroup && !steps.ShowAccessForColleagues);
            Assert.Equal("0", Setting(school, DirectAccess));

            // No group option is ticked yet, so Next is disabled.
            Assert.False(steps.CreateGroupNextButtonEnabled);
            steps.AllowCreateGroupWithAssessmentChecked = true;
            await _fixture.Run(steps.SaveCreateGroupSettingCommand);
            Assert.True(steps.ShowWhatToDoNextScreen && steps.CanCreateGroup);
            // Allowing group creation with assessment is expected to be stored as "1" and to show
            // the final step with CanCreateGroup set.
            Assert.Equal("1", Setting(school, CreateGroup));
            await _fixture.Run(steps.GoToTimelineViewCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView);

            // Only administrators create groups: the last step ends the onboarding at once.
            await _fixture.Menu.ModalService.ShowModalAsync<OnboardingFirstAdminView>(null);
            steps = _fixture.ViewModel<OnboardingFirstAdminViewModel>();
            steps.GoToSettingsCommand.Execute(null);
            // Rejecting direct access here is expected to save WithoutSchoolDomain rather than a
            // Reject value.
            steps.RejectDirectAccessChecked = true;
            await _fixture.Run(steps.SaveDirectAccessSettingCommand);
            steps.RejectCreateGroupChecked = true;
            // With group creation rejected, no final step is awaited, and the test only waits for
            // the timeline to come back.
            await _fixture.Run(steps.SaveCreateGroupSettingCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            Assert.Equal(((int)OnboardingDirectAccessEnum.WithoutSchoolDomain).ToString(), Setting(school, DirectAccess));
            Assert.Equal("2", Setting(school, CreateGroup));
        }

        [Fact]
        public async Task A_new_school_is_started_from_the_search_refusing_a_taken_code_and_can_be_signed_in_to()
        {
            // A random suffix keeps the name unique, so the search in PickOrganizationAsync
            // returns exactly one hit.
            var name = "Basisschool " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The organization has no TenantId, so it belongs to no school, and picking it opens
            // the new-school page.
            Store.Organizations.Add(new Organization { Id = "T" + Store.NextId(), Type = 0, Name = name, City = "Teststad" });
            var create = await PickOrganizationAsync("Primary school", name);
            await _fixture.Until(() => _fixture.Top is OrganizationsCreateNewTenantView);
            var tenant = _fixture.ViewModel<OrganizationsCreateNewTenantViewModel>();
            Assert.Equal(name, tenant.UserInput.OrganizationName);

            // The code "regenboog" is expected to be taken already, so the step stays on the code
            // form and shows the SchoolCodeTaken error.
            tenant.UserInput.TenancyName = "regenboog";
            await _fixture.Run(tenant.TenancyNameGoNextCommand);
            Assert.False(tenant.TenancyNameIsValid);
            Assert.Equal("SchoolCodeTaken", tenant.TenancyNameErrorMessage);
            Assert.True(tenant.ShowTenancyNameStackLayout);

            // A fresh random code is free, so the flow moves on to the account step.
            var code = "n" + Guid.NewGuid().ToString("N").Substring(0, 8);
            tenant.UserInput.TenancyName = code;
            await _fixture.Run(tenant.TenancyNameGoNextCommand);
            Assert.True(tenant.ShowAccountRegisterStackLayout);
            tenant.UserToRegister.Name = "Nina";
            tenant.UserToRegister.Surname = "Nieuw";
            tenant.UserToRegister.EmailAddress = "nina@" + code + ".test";
            tenant.UserToRegister.Password = "Nieuw123!";
            await _fixture.Run(tenant.RegisterGoNextCommand);
            Assert.True(tenant.ShowAccountOverviewStackLayout);
            // Terms are accepted before the final command, which creates the school and its first
            // user and then shows the welcome step.
            tenant.TermsAccepted = true;
            await _fixture.Run(tenant.RegisterUserCommand);
            Assert.True(tenant.ShowWelcomeStackLayout && !tenant.ShowAccountOverviewStackLayout);

            // Single fails unless exactly one tenant has the new code, and the organization picked
            // earlier must now point to that tenant.
            var school = Store.Tenants.Single(t => t.TenancyName == code);
            Assert.Equal(name, school.Name);
            Assert.Equal(school.Id, Store.Organizations.Single(o => o.Name == name).TenantId);
            await _fixture.Run(tenant.GoToLoginCommand);
            var login = _fixture.ViewModel<LoginViewModel>();
            await _fixture.Run(login.GoToStaffLoginViewCommand);
            await _fixture.Run(login.GoToTenancyViewCommand);
            login.TenancyName = code;
            await _fixture.Run(login.GoToLoginViewCommand);
            // After the new code is entered, the login form is expected to be prefilled with the
            // credentials that were just registered.
            Assert.Equal(("nina@" + code + ".test", "Nieuw123!"), (login.UserName, login.Password));
            await _fixture.Run(login.LoginUserCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            // The admin settings entry in the menu shows that the registering user got admin
            // access to the new school.
            Assert.Contains(_fixture.Menu.SubMenuItems, i => i.ViewType == typeof(AdminListView));
        }

        [Fact]
        public async Task A_colleague_joins_an_existing_school_is_assessed_by_its_administrator_and_signs_in_there()
        {
            var school = NewSchool();
            // Linking the organization to the school's tenant makes picking it lead to the join
            // page of an existing school.
            Store.Organizations.Add(new Organization { Id = "T" + Store.NextId(), Type = 0, Name = school.Name, TenantId = school.Id });
            // A pending carer with a pending group request is seeded as well, yet the assessment
            // list must hold only the newly registered colleague.
            var carer = new User { Id = Store.NextId(), TenantId = school.Id, UserName = "wacht", Name = "Wim", Surname = "Wachter", Roles = { "Carer" }, RegistrationStatus = "Pending" };
            Store.Users.Add(carer);
            var group = new Group { Id = Store.NextId(), TenantId = school.Id, Name = "Groep 1" };
            Store.Groups.Add(group);
            Store.SetRequest(group, carer, "Pending");

            var create = await PickOrganizationAsync("Primary school", school.Name);
            await _fixture.Until(() => _fixture.Top is OrganizationsCreateUserExistingTenantView);
            var join = _fixture.ViewModel<OrganizationsCreateUserExistingTenantViewModel>();
            Assert.Equal(school.Name, join.UserInput.OrganizationName);
            var email = "cor@elders.test";
            join.UserToRegister.Name = "Cor";
            join.UserToRegister.Surname = "Collega";
            join.UserToRegister.EmailAddress = email;
            // A four-letter password is refused: the page stays on the register step and no user
            // with that address is stored.
            join.UserToRegister.Password = "kort";
            join.TermsAccepted = true;
            await _fixture.Run(join.RegisterUserCommand);
            Assert.True(join.ShowAccountRegisterStackLayout);
            Assert.DoesNotContain(Store.Users, u => u.EmailAddress == email);

            join.UserToRegister.Password = "Collega123!";
            await _fixture.Run(join.RegisterUserCommand);
            Assert.True(join.ShowRegisterCompleteStackLayout);
            // The colleague is stored under the picked school with the status Pending until an
            // administrator acts on it.
            var colleague = Store.Users.Single(u => u.TenantId == school.Id && u.EmailAddress == email);
            Assert.Equal("Pending", colleague.RegistrationStatus);
            await _fixture.Run(join.GoToLoginCommand);
            Assert.IsType<LoginView>(_fixture.Top);

            await _fixture.SignInAsync(school.TenancyName, "admin", "Admin123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            await _fixture.OpenFromMenuAsync(typeof(MySettingsView));
            var mySettings = _fixture.ViewModel<MySettingsViewModel>();
            // The menu items may fill in after the page opens, so the test waits for the
            // assessment entry before clicking it.
            await _fixture.Until(() => mySettings.MySettingsMenuItems.Any(i => i.ViewType == typeof(OrganizationsAssessCreateUserView)));
            await _fixture.Run(mySettings.MenuItemClickedCommand, mySettings.MySettingsMenuItems.First(i => i.ViewType == typeof(OrganizationsAssessCreateUserView)));
            await _fixture.Until(() => _fixture.Top is OrganizationsAssessCreateUserView);
            var assess = _fixture.ViewModel<OrganizationsAssessCreateUserViewModel>();
            var row = Assert.Single(assess.UsersToAssess);
            Assert.Equal("Cor Collega", row.Name);

            // The queued answer replies to the confirmation that approving is expected to ask for,
            // so the approval goes ahead.
            _fixture.Answers.Enqueue("yes");
            await _fixture.Run(assess.ApproveUserCommand, row);
            Assert.False(assess.UsersToAssessPresent);
            Assert.Equal("Accepted", colleague.RegistrationStatus);
            // Approval is expected to set Accepted and to send the colleague a mail that contains
            // the school code.
            Assert.Contains(Store.Mails, m => m.To == email && m.Body.Contains(school.TenancyName));

            await _fixture.SignInAsync(school.TenancyName, email, "Collega123!", parent: false);
            // Only leaving the login page is awaited, so any first page the colleague lands on
            // passes.
            await _fixture.Until(() => !(_fixture.Top is LoginView));
            Assert.Equal("Cor Collega", _fixture.Menu.UserNameAndSurname);
        }

        [Fact]
        public async Task The_users_screen_pages_and_opens_a_user_and_the_schools_screen_lists_the_users_schools()
        {
            var school = NewSchool();
            // The 24 carers plus the school's admin make 25 users, more than the first page of 20.
            for (var i = 0; i < 24; i++)
            {
                Store.Users.Add(new User { Id = Store.NextId(), TenantId = school.Id, UserName = "u" + i, Name = "User" + i.ToString("00"), Surname = "Test", Roles = { "Carer" } });
            }

            await _fixture.SignInAsync(school.TenancyName, "admin", "Admin123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);

            // Nothing in the app opens the users or schools screen; they are shown as a menu item would.
            await _fixture.Menu.NavigationService.SetDetailPageAsync(typeof(UsersView));
            await _fixture.Until(() => _fixture.Top is UsersView);
            var users = _fixture.ViewModel<UsersViewModel>();
            Assert.Equal(20, users.Users.Count);
            ((UsersView)_fixture.Top).ListView_OnItemAppearing(null, new ItemVisibilityEventArgs(users.Users.Last(), 19));
            await _fixture.Until(() => users.Users.Count == 25);
            // The admin is expected first and u0 second; the two-digit names keep text order the
            // same as number order.
            Assert.Equal("Ada Admin", users.Users[0].FullName);

            await _fixture.Run(users.UserTappedCommand, users.Users[1]);
            await _fixture.Until(() => _fixture.Top is UserDetailsView);
            Assert.Equal("u0", _fixture.ViewModel<UserDetailsViewModel>().User.UserName);

            // The schools screen lists every school where the user's e-mail address has an account.
            var other = NewSchool();
            // A second account in another school has the first admin's e-mail address, so the
            // schools screen should list both schools.
            Store.Users.Add(new User { Id = Store.NextId(), TenantId = other.Id, UserName = "ada", EmailAddress = "ada@" + school.TenancyName + ".test", Roles = { "Teacher" } });
            await _fixture.Menu.NavigationService.SetDetailPageAsync(typeof(TenantsView));
            await _fixture.Until(() => _fixture.Top is TenantsView);
            // The expected names are put in name order before comparing, so the screen must list
            // the schools sorted by name.
            Assert.Equal(new[] { school.Name, other.Name }.OrderBy(n => n), _fixture.ViewModel<TenantsViewModel>().Tenants.Select(t => t.Name));
        }
    }
}
