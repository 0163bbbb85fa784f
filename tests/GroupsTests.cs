/*
 * Tests the group screens: creating, editing and approving groups, member roles, the group code
 * letter and the import wizard. Each test first builds its own school with NewSchool, under a
 * fresh tenancy name, so what it changes never touches other tests' data in the shared store.
 * Tests then sign in as that school's teacher, open the groups list from the menu and drive the
 * view models through the fixture, checking both the screens and the store. Pick taps a row
 * through the ListView itself, so the view's own tap handling picks the item, as on a phone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Services.Modal;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.ViewModels.Import;
using Ralvavik.Belnetix.ViewModels.MyGroups;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Import;
using Ralvavik.Belnetix.Views.MyGroups;
using Ralvavik.Belnetix.Views.Timeline;
using StandIn.Server;
using Xamarin.Forms;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so the Id taken from the highest
    /// existing one below cannot clash with another test's.
    /// </summary>
    [Collection("App")]
    public class GroupsTests
    {
        private const string Password = "Secret123!";
        private readonly AppFixture _fixture;

        public GroupsTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        private Store Store => _fixture.Store;

        /// <summary>
        /// A school of the test's own: admin "admin", teacher "juf" and the class Groep 7 with
        /// the pupil Mila and her carer Sara, so no other test's data changes.
        /// </summary>
        private (Tenant School, Group Class) NewSchool(string createGroupSetting = "0")
        {
            // "g" and eight hex characters, used as the tenancy name, in the school name and as
            // the mail domain of its users.
            var code = "g" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var school = new Tenant { Id = Store.Tenants.Max(t => t.Id) + 1, TenancyName = code, Name = "School " + code };
            // The tests use "0" (the default) for creating active groups at once, "1" for groups
            // waiting to be approved, and "2" for linking only, as their assertions show.
            school.Settings[CustomerSettingsAppService.CreateGroupSetting] = createGroupSetting;
            Store.Tenants.Add(school);
            User Add(string userName, string name, string role)
            {
                var user = new User { Id = Store.NextId(), TenantId = school.Id, UserName = userName, Name = name, Surname = "Test", EmailAddress = userName + "@" + code + ".test", Password = Password, Roles = { role } };
                Store.Users.Add(user);
                return user;
            }

            Add("admin", "Ada", "Admin");
            // GroupType 1 is a class, the same value the create test expects for "Class"; the code
            // comes from Group.NewCode, given the store.
            var group = new Group { Id = Store.NextId(), TenantId = school.Id, Name = "Groep 7", Code = Group.NewCode(Store), GroupType = 1, SchoolyearId = 2026 };
            // Members maps a user id to that user's role in the group; the teacher, the carer and
            // the pupil are each added under their own role.
            group.Members[Add("juf", "Juf", "Teacher").Id] = "Teacher";
            var carer = Add("sara", "Sara", "Carer");
            var pupil = Add("mila", "Mila", "Pupil");
            group.Members[carer.Id] = "Carer";
            group.Members[pupil.Id] = "Pupil";
            // The ChildLink makes the carer the pupil's carer, which the carers page later shows.
            Store.ChildLinks.Add(new ChildLink { CarerId = carer.Id, PupilId = pupil.Id });
            Store.Groups.Add(group);
            return (school, group);
        }

        private async Task<MyGroupsListViewModel> OpenGroupsAsync(Tenant school, string user = "juf")
        {
            await _fixture.SignInAsync(school.TenancyName, user, Password, parent: false);
            await _fixture.OpenFromMenuAsync(typeof(MyGroupsListView));
            var list = _fixture.ViewModel<MyGroupsListViewModel>();
            // HasGroups becomes true once the list has loaded at least one group; every school
            // made by NewSchool has one.
            await _fixture.Until(() => list.HasGroups);
            return list;
        }

        private async Task<MyGroupDetailViewModel> OpenDetailAsync(Tenant school)
        {
            var list = await OpenGroupsAsync(school);
            await _fixture.Run(list.GroupTappedCommand, list.Groups.Single(g => g.Name == "Groep 7"));
            // Waits for GroupStudentsPresent, so the counts and the code are loaded before a test
            // reads them.
            await _fixture.Until(() => _fixture.Top is MyGroupDetailView && _fixture.ViewModel<MyGroupDetailViewModel>().GroupStudentsPresent);
            return _fixture.ViewModel<MyGroupDetailViewModel>();
        }

        private async Task<CreateGroupViewModel> OpenCreateAsync(MyGroupsListViewModel list, string name, string groupType)
        {
            // Answers the choice that AddGroupCommand offers with "CreateNewGroup", so the create
            // page opens.
            _fixture.Answers.Enqueue("CreateNewGroup");
            await _fixture.Run(list.AddGroupCommand);
            // Waits until the school years are loaded, because picking a group type changes which
            // school year is selected.
            await _fixture.Until(() => _fixture.Top is CreateGroupView && _fixture.ViewModel<CreateGroupViewModel>().Schoolyears.Any());
            var create = _fixture.ViewModel<CreateGroupViewModel>();
            create.Name = name;
            // Run directly rather than through the fixture, so the type change takes effect before
            // the caller reads the school years.
            create.GroupTypeTappedCommand.Execute(create.GroupTypes.Single(t => t.DisplayText == groupType));
            return create;
        }

        /// <summary>Taps row n of the page's list that shows the items, as the phone does.</summary>
        private void Pick(IEnumerable items, int row)
        {
            // All walks the logical tree depth first and returns every descendant. Single matches
            // the ListView whose ItemsSource is this very collection and throws if none or several
            // do; NotifyRowTapped raises the tap for that row as a user's tap would.
            IEnumerable<Element> All(Element element) => element.LogicalChildren.SelectMany(c => new[] { c }.Concat(All(c)));
            All(_fixture.Top).OfType<ListView>().Single(l => l.ItemsSource == items).NotifyRowTapped(row, null);
        }

        [Fact]
        public async Task A_teacher_creates_a_class_with_one_school_year_and_sees_its_detail()
        {
            var (school, _) = NewSchool();
            var create = await OpenCreateAsync(await OpenGroupsAsync(school), "Groep 8", "Class");
            // A new class starts with the first school year selected.
            Assert.True(create.Schoolyears.First().IsSelected);

            // The school years are one choice; a class without a school year is refused.
            Pick(create.Schoolyears, create.Schoolyears.Count - 1);
            Assert.Equal("-1", create.Schoolyears.Single(y => y.IsSelected).Value);
            await _fixture.Run(create.SaveCommand);
            // Saving a class without a school year is refused with ClassMustHaveSchoolyear, and no
            // group is stored.
            Assert.True(_fixture.Saw("ClassMustHaveSchoolyear"));
            Assert.DoesNotContain(Store.Groups, g => g.TenantId == school.Id && g.Name == "Groep 8");

            Pick(create.Schoolyears, 0);
            await _fixture.Run(create.SaveCommand);
            await _fixture.Until(() => _fixture.Top is MyGroupDetailView && _fixture.ViewModel<MyGroupDetailViewModel>().CurrentGroupName == "Groep 8");
            var saved = Store.Groups.Single(g => g.TenantId == school.Id && g.Name == "Groep 8");
            Assert.Equal(saved.Code, _fixture.ViewModel<MyGroupDetailViewModel>().GroupCode);
            // The saved class has GroupType 1 and the first year's Value as its SchoolyearId, and
            // it is active because this school's setting is "0".
            Assert.Equal((1, int.Parse(create.Schoolyears[0].Value), true), (saved.GroupType, saved.SchoolyearId, saved.IsActive));
            // The creator is the group's only member, as Teacher.
            Assert.Equal("Teacher", saved.Members.Single().Value);
        }

        [Fact]
        public async Task A_teacher_edits_a_class_into_a_regular_group_without_a_school_year()
        {
            var (school, group) = NewSchool();
            var detail = await OpenDetailAsync(school);
            await _fixture.Run(detail.GoToEditGroupScreenCommand);
            await _fixture.Until(() => _fixture.Top is CreateGroupView);
            var edit = _fixture.ViewModel<CreateGroupViewModel>();

            // Regular takes the last school year, "No school year", in place of the class's year.
            edit.GroupTypeTappedCommand.Execute(edit.GroupTypes.Single(t => t.DisplayText == "Regular"));
            Assert.Equal("-1", edit.Schoolyears.Single(y => y.IsSelected).Value);
            await _fixture.Run(edit.SaveCommand);
            await _fixture.Until(() => _fixture.Top is MyGroupDetailView);
            // The store's group object itself is updated: type 0 and no school year.
            Assert.Equal((0, -1), (group.GroupType, group.SchoolyearId));
        }

        [Fact]
        public async Task A_teacher_only_links_a_group_when_the_school_leaves_creating_to_admins()
        {
            // Under "2", AddGroupCommand opens LinkChildView directly, and no choice offering
            // CreateNewGroup is logged.
            var (school, _) = NewSchool(createGroupSetting: "2");
            var list = await OpenGroupsAsync(school);

            await _fixture.Run(list.AddGroupCommand);

            await _fixture.Until(() => _fixture.Top is LinkChildView);
            Assert.False(_fixture.Saw("CreateNewGroup"));
        }

        [Fact]
        public async Task A_group_created_under_assessment_waits_until_the_admin_approves_it()
        {
            // Under "1" the group is saved inactive, and the list marks it with NeedsToBeAssessed
            // until an admin approves it.
            var (school, _) = NewSchool(createGroupSetting: "1");
            var create = await OpenCreateAsync(await OpenGroupsAsync(school), "Schaakclub", "Regular");
            await _fixture.Run(create.SaveCommand);
            await _fixture.Until(() => _fixture.Top is MyGroupsListView && _fixture.ViewModel<MyGroupsListViewModel>().Groups.Any(g => g.Name == "Schaakclub"));
            Assert.True(_fixture.ViewModel<MyGroupsListViewModel>().Groups.Single(g => g.Name == "Schaakclub").NeedsToBeAssessed);
            var group = Store.Groups.Single(g => g.TenantId == school.Id && g.Name == "Schaakclub");
            Assert.False(group.IsActive);

            // Signing in as the school's admin, whose settings menu offers the assess page once it
            // has loaded.
            await _fixture.SignInAsync(school.TenancyName, "admin", Password, parent: false);
            await _fixture.OpenFromMenuAsync(typeof(MySettingsView));
            var settings = _fixture.ViewModel<MySettingsViewModel>();
            await _fixture.Until(() => settings.MySettingsMenuItems.Any(i => i.ViewType == typeof(AssessCreateGroupView)));
            await _fixture.Run(settings.MenuItemClickedCommand, settings.MySettingsMenuItems.Single(i => i.ViewType == typeof(AssessCreateGroupView)));
            await _fixture.Until(() => _fixture.Top is AssessCreateGroupView);
            var assess = _fixture.ViewModel<AssessCreateGroupViewModel>();
            // "ok" answers the approve confirm; afterwards the page has no inactive groups left
            // and the stored group is active.
            _fixture.Answers.Enqueue("ok");
            await _fixture.Run(assess.ApproveGroupCommand, assess.InactiveGroups.Single(g => g.Name == "Schaakclub"));

            Assert.False(assess.InactiveGroupsPresent);
            Assert.True(group.IsActive);
        }

        [Fact]
        public async Task A_teacher_sees_the_pupils_with_their_carers_and_mails_the_group_code_letter()
        {
            var (school, group) = NewSchool();
            var detail = await OpenDetailAsync(school);
            // The counts are strings: one pupil (Mila), one member (the carer Sara) and one
            // teacher; the code must equal the stored one.
            Assert.Equal(("1", "1", "1", group.Code), (detail.StudentCount, detail.GroupMemberCount, detail.GroupTeacherCount, detail.GroupCode));

            await _fixture.Run(detail.OpenPrintGroupCodeModalCommand);
            await _fixture.Until(() => _fixture.Top is PrintGroupCodeModalView);
            await _fixture.Run(_fixture.ViewModel<PrintGroupCodeModalViewModel>().EmailGroupCodeLetterCommand);
            await _fixture.Until(() => _fixture.Top is MyGroupDetailView);
            Assert.True(_fixture.Saw("MailSent"));
            // The mail to the teacher's address contains the group code; Last takes the newest
            // such mail, since the store holds mails of other tests too.
            Assert.Contains(group.Code, Store.Mails.Last(m => m.To == "juf@" + school.TenancyName + ".test").Body);

            await _fixture.Run(detail.GoToStudentDetailModalCommand);
            await _fixture.Until(() => _fixture.Top is MyGroupUsersView && _fixture.ViewModel<MyGroupUsersViewModel>().CanEdit);
            var pupils = _fixture.ViewModel<MyGroupUsersViewModel>();
            await _fixture.Run(pupils.GoToUserCarersCommand, pupils.Students.Single(s => s.FullName == "Mila Test"));
            await _fixture.Until(() => _fixture.Top is MyGroupCarersView);
            // The carers page of Mila lists Sara, from the ChildLink that NewSchool added.
            Assert.Equal(new[] { "Sara Test" }, _fixture.ViewModel<MyGroupCarersViewModel>().Carers);
        }

        [Fact]
        public async Task A_role_change_is_seen_on_the_next_load()
        {
            var (school, group) = NewSchool();
            var detail = await OpenDetailAsync(school);
            await _fixture.Run(detail.GoToMemberDetailModalCommand);
            await _fixture.Until(() => _fixture.Top is MyGroupUsersView && _fixture.ViewModel<MyGroupUsersViewModel>().CanEdit);
            var members = _fixture.ViewModel<MyGroupUsersViewModel>();
            var sara = members.Members.Single(m => m.FullName == "Sara Test");

            await _fixture.Run(members.GoToUserRolesCommand, sara);
            await _fixture.Until(() => _fixture.Top is MyGroupUserRolesView && _fixture.ViewModel<MyGroupUserRolesViewModel>().MemberSelected);
            var roles = _fixture.ViewModel<MyGroupUserRolesViewModel>();
            // Moves Sara from the member role to group admin; the roles page opened with
            // MemberSelected true for her.
            roles.MemberSelected = false;
            roles.GroupAdminSelected = true;
            await _fixture.Run(roles.SaveUserGroupRelationCommand);

            // Back on the users page Sara is gone from Members, and in the store she has only the
            // GroupAdmin role.
            await _fixture.Until(() => _fixture.Top is MyGroupUsersView && !members.Members.Any());
            Assert.Equal(new[] { "GroupAdmin" }, group.RolesOf(sara.Id));
            await DependencyResolver.Resolve<INavigationService>().GoBackAsync();
            // After going back the detail reloads its counts: one group admin and no members.
            await _fixture.Until(() => _fixture.Top is MyGroupDetailView && detail.GroupAdminCount == "1" && detail.GroupMemberCount == "0");
        }

        [Fact]
        public async Task The_import_wizard_brings_the_chosen_users_and_the_posts_into_the_group()
        {
            // Nothing in the app opens the wizard; it is a modal given the group's id.
            var (school, group) = NewSchool();
            await _fixture.SignInAsync(school.TenancyName, "juf", Password, parent: false);
            // The modal is given the group's id and shows that group's name once it has loaded.
            await DependencyResolver.Resolve<IModalService>().ShowModalAsync<ImportView>(group.Id);
            await _fixture.Until(() => _fixture.Top is ImportView && _fixture.ViewModel<ImportViewModel>().BelnetixGroupName == "Groep 7");
            var wizard = _fixture.ViewModel<ImportViewModel>();
            // The first screen is valid with nothing filled in; the credentials screen becomes
            // valid only once both the address and the password are set.
            Assert.True(wizard.InputValid);

            await _fixture.Run(wizard.NextCommand);
            Assert.True(wizard.ShowCredentialsScreen);
            Assert.False(wizard.InputValid);
            wizard.EmailAddress = "anna@oudeklasapp.test";
            wizard.Password = "Wrong123!";
            Assert.True(wizard.InputValid);
            // A wrong password shows the error text and keeps the wizard on the credentials
            // screen.
            await _fixture.Run(wizard.NextCommand);
            Assert.True(_fixture.Saw("The email address or password is not correct."));
            Assert.True(wizard.ShowCredentialsScreen);
            wizard.Password = "Import123!";
            await _fixture.Run(wizard.NextCommand);

            Assert.True(wizard.ShowPickGroupScreen);
            Assert.False(wizard.InputValid);
            // Tapping row 1 and then row 0 leaves only row 0 selected, so only one group can be
            // picked.
            Pick(wizard.Groups, 1);
            Pick(wizard.Groups, 0);
            Assert.Equal("Groep 3A (vorig jaar)", wizard.Groups.Single(g => g.IsSelected).Name);
            Assert.True(wizard.InputValid);
            await _fixture.Run(wizard.NextCommand);

            Assert.True(wizard.ShowUserSelectionScreen && wizard.InputValid);
            // Deselecting Piet Jansen keeps him out of the import; the check screen lists only the
            // four users still selected.
            wizard.ImportUsersSelection.Single(u => u.DisplayText == "Piet Jansen").IsSelected = false;
            await _fixture.Run(wizard.NextCommand);

            Assert.True(wizard.ShowImportPostsScreen && wizard.InputValid);
            // Turning DoNotImportPosts off makes the screen invalid until ImportPosts is turned
            // on.
            wizard.DoNotImportPosts = false;
            Assert.False(wizard.InputValid);
            wizard.ImportPosts = true;
            Assert.True(wizard.InputValid);
            await _fixture.Run(wizard.NextCommand);

            Assert.True(wizard.ShowCheckScreen);
            Assert.Equal(new[] { "Anna de Vries", "Lotte Jansen", "Sanne Visser", "Mees Visser" }, wizard.NewImportUsers.Select(u => u.FullName));
            await _fixture.Run(wizard.NextCommand);
            Assert.True(wizard.ShowDoneScreen);
            // Imported users are told apart from NewSchool's users by a non-null ImportSourceKey;
            // the dictionary maps each one's first name to their role in the group.
            var imported = group.Members.Where(m => Store.Users.Single(u => u.Id == m.Key).ImportSourceKey != null)
                .ToDictionary(m => Store.Users.Single(u => u.Id == m.Key).Name, m => m.Value);
            Assert.Equal(new Dictionary<string, string> { { "Anna", "Teacher" }, { "Lotte", "Pupil" }, { "Sanne", "Carer" }, { "Mees", "Pupil" } }, imported);
            // Two posts were brought into the group.
            Assert.Equal(2, Store.Posts.Count(p => p.GroupIds.Contains(group.Id)));

            // Next on the done screen closes the wizard and lands on the timeline.
            await _fixture.Run(wizard.NextCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView);
        }
    }
}
