/*
 * Drives the app end to end through a shared fixture to check sign-in, account switching,
 * forgetting accounts and session expiry. Each test signs in or starts the app through the
 * fixture, fires view-model commands with Run, and waits with Until for the top page to settle
 * before asserting on menu items or on messages the fixture saw. Because navigation finishes
 * asynchronously, the assertions on the top page come after Until rather than straight after a
 * command.
 */
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Admin;
using Ralvavik.Belnetix.Views.Messages;
using Ralvavik.Belnetix.Views.Timeline;
using Xamarin.Forms;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    /// <summary>
    /// Sharing the "App" collection gives every test the same fixture, and xUnit runs tests of one
    /// collection one after another, not in parallel.
    /// </summary>
    [Collection("App")]
    public class SignInTests
    {
        private readonly AppFixture _fixture;

        public SignInTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task A_parent_signs_in_sees_the_menu_and_a_restart_opens_signed_in()
        {
            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");

            await _fixture.Until(() => _fixture.Top is TimelineView);
            Assert.Equal("Piet Jansen", _fixture.Menu.UserNameAndSurname);
            // A parent account is expected not to get the yearbook entry, while the teacher test
            // below expects it.
            Assert.DoesNotContain(_fixture.Menu.MainMenuItems, i => i.ViewType == typeof(YearbookView));

            // Restarting with forget set to false keeps the stored sign-in, so the app should open
            // straight on the timeline rather than on the login page.
            await _fixture.StartAppAsync(forget: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);
        }

        [Fact]
        public async Task A_teacher_signs_in_and_the_menu_follows_the_granted_permissions()
        {
            // The parent flag set to false takes the staff sign-in path instead of the parent one.
            await _fixture.SignInAsync("regenboog", "anna", "Teacher123!", parent: false);

            await _fixture.Until(() => _fixture.Top is TimelineView);
            Assert.Contains(_fixture.Menu.MainMenuItems, i => i.ViewType == typeof(YearbookView));
            Assert.DoesNotContain(_fixture.Menu.SubMenuItems, i => i.ViewType == typeof(AdminListView));
            await _fixture.OpenFromMenuAsync(typeof(MessageListView));
        }

        [Fact]
        public async Task A_wrong_school_code_or_password_shows_why_and_stays_on_the_login_screen()
        {
            await _fixture.StartAppAsync();
            var login = _fixture.ViewModel<LoginViewModel>();
            // The school code is chosen before the credentials, so the test goes to the parent
            // login, then the tenancy view, then tries to advance with a code that matches no
            // school.
            await _fixture.Run(login.GoToParentLoginViewCommand);
            await _fixture.Run(login.GoToTenancyViewCommand);
            login.TenancyName = "nietbestaand";
            await _fixture.Run(login.GoToLoginViewCommand);
            Assert.True(_fixture.Saw("There is no school with the code nietbestaand."));
            // The unknown school must leave the tenancy view open, so the user can correct the
            // code.
            Assert.True(login.IsTenancyViewVisible);

            login.TenancyName = "regenboog";
            await _fixture.Run(login.GoToLoginViewCommand);
            login.UserName = "piet";
            login.Password = "wrong";
            await _fixture.Run(login.LoginUserCommand);
            Assert.True(_fixture.Saw("Invalid user name or password"));
            Assert.IsType<LoginView>(_fixture.Top);
        }

        [Fact]
        public async Task A_second_account_is_added_switched_to_and_forgotten_and_forgetting_the_last_logs_out()
        {
            await _fixture.SignInAsync("regenboog", "piet", "Carer123!");
            await _fixture.Until(() => _fixture.Top is TimelineView);
            await _fixture.AddSecondAccountAsync("eikenhof", "piet");
            Assert.Equal("Eikenhof", _fixture.Menu.AccountsMenuItems.Single(a => a.IsCurrentAccount).TenantName);

            // The only non-current account here is the first one, De Regenboog, so selecting it
            // switches back.
            await _fixture.Run(_fixture.Menu.AccountItemSelectedCommand, _fixture.Menu.AccountsMenuItems.Single(a => !a.IsCurrentAccount));
            await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.Menu.AccountsMenuItems.Single(a => a.IsCurrentAccount).TenantName == "De Regenboog");

            // Forgetting an account asks for confirmation, and the queued answer must be in place
            // before the command runs.
            _fixture.Answers.Enqueue("yes");
            await _fixture.Run(_fixture.Menu.ForgetAccountCommand, _fixture.Menu.AccountsMenuItems.Single(a => !a.IsCurrentAccount));
            Assert.Single(_fixture.Menu.AccountsMenuItems);

            _fixture.Answers.Enqueue("yes");
            // Forgetting the last remaining account signs the user out instead of switching.
            await _fixture.Run(_fixture.Menu.ForgetAccountCommand, _fixture.Menu.AccountsMenuItems.Single());
            await _fixture.Until(() => _fixture.Top is LoginView);

            // Back on the login page leaves the app; the signed-out pages are gone.
            Assert.False(Application.Current.MainPage.SendBackButtonPressed());
            Assert.IsType<LoginView>(_fixture.Top);
        }

        [Fact]
        public async Task Forgetting_the_current_account_switches_to_the_next_with_its_own_permissions()
        {
            await _fixture.SignInAsync("regenboog", "admin", "Admin123!", parent: false);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            await _fixture.AddSecondAccountAsync("regenboog", "marie");
            await _fixture.Run(_fixture.Menu.AccountItemSelectedCommand, _fixture.Menu.AccountsMenuItems.Single(a => !a.IsCurrentAccount));
            // Switching makes the admin the current account, whose permissions include the admin
            // list.
            await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.Menu.UserNameAndSurname == "Ada Admin");
            Assert.Contains(_fixture.Menu.SubMenuItems, i => i.ViewType == typeof(AdminListView));

            _fixture.Answers.Enqueue("yes");
            // Forgetting the current account rather than another one forces a switch to the
            // remaining account.
            await _fixture.Run(_fixture.Menu.ForgetAccountCommand, _fixture.Menu.AccountsMenuItems.Single(a => a.IsCurrentAccount));
            await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.Menu.UserNameAndSurname == "Marie Bakker");
            // The menu is rebuilt for the remaining account, so the admin and yearbook entries
            // must disappear.
            Assert.DoesNotContain(_fixture.Menu.MainMenuItems, i => i.ViewType == typeof(YearbookView));
            Assert.DoesNotContain(_fixture.Menu.SubMenuItems, i => i.ViewType == typeof(AdminListView));
        }

        [Fact]
        public async Task An_expired_session_leads_back_to_the_login_screen()
        {
            await _fixture.SignInAsync("regenboog", "marie", "Carer123!");
            await _fixture.Until(() => _fixture.Top is TimelineView);
            // Clearing the stored tokens makes the next request behave like one with an expired
            // session.
            _fixture.Store.Tokens.Clear();

            await _fixture.Run(_fixture.Menu.MenuItemSelectedCommand, _fixture.Menu.MainMenuItems.First(i => i.ViewType == typeof(MessageListView)));

            await _fixture.Until(() => _fixture.Top is LoginView);
            Assert.True(_fixture.Saw("Sessie verlopen"));
        }
    }
}
