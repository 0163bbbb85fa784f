/*
 * Each test drives the app's view models and pages through one account flow: sign-in, password
 * reset, email confirmation, registration by code or invitation, linking a child, and signing in
 * through an external provider. Afterwards it checks the page on top and the users, groups, child
 * links and mails in the shared Store. Reset and confirmation mails are read back from
 * Store.Mails, and their links are handed to the app as a phone would hand them over. Steps that
 * run asynchronously are awaited through _fixture.Run and _fixture.Until. Because the Store lives
 * on between tests, a test that needs a fresh account adds it with Store.NextId and an address of
 * its own.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.ViewModels.Onboarding;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.MyGroups;
using Ralvavik.Belnetix.Views.Onboarding;
using Ralvavik.Belnetix.Views.Timeline;
using StandIn.Server;
using Xamarin.Forms;
using Xunit;

namespace Ralvavik.Belnetix.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another and gives them the fixture
    /// created for that collection, so these tests share a single app and Store and never run
    /// alongside each other.
    /// </summary>
    [Collection("App")]
    public class AccountsTests
    {
        private readonly AppFixture _fixture;

        public AccountsTests(AppFixture fixture)
        {
            _fixture = fixture;
        }

        private Store Store => _fixture.Store;

        /// <summary>
        /// Single throws when no user or more than one user has the address, so every address these
        /// tests look up must be unique across all schools in the Store.
        /// </summary>
        private User UserOf(string email) => Store.Users.Single(u => u.EmailAddress == email);

        /// <summary>
        /// Last throws when no mail was sent to the address; otherwise the body of the newest mail
        /// is returned, which is the one the step just before it caused.
        /// </summary>
        private string LastMailTo(string email) => Store.Mails.Last(m => m.To == email).Body;

        /// <summary>Hands a link to the app as the phone does, and waits for the page it opens.</summary>
        private async Task OpenLinkAsync(string link, Type page)
        {
            // The page shown before the link is remembered so that the wait also ends when the
            // link opens a page of a type that is already on top. Opening the same link a second
            // time gives a new page instance, and that new instance is what the wait looks for.
            var before = _fixture.Top;
            Application.Current.SendOnAppLinkRequestReceived(new Uri(link));
            await _fixture.Until(() => _fixture.Top.GetType() == page && _fixture.Top != before);
        }

        /// <summary>Asks the school's server for a reset mail, as the school's website does.</summary>
        private static async Task SendPasswordResetCodeAsync(int tenantId, string email)
        {
            using (var http = new HttpClient())
            {
                // The server takes the school from this header, in the same way
                // TokenAuthController.Authenticate takes it from the session.
                http.DefaultRequestHeaders.Add("Abp.TenantId", tenantId.ToString());
                // PostAsync does not throw on an error status and the response is not read, so a
                // failed request only shows up later, when LastMailTo finds no mail.
                await http.PostAsync(ApiUrlConfig.BaseUrl + "api/services/app/Account/SendPasswordResetCode", new StringContent("{\"emailAddress\":\"" + email + "\"}", Encoding.UTF8, "application/json"));
            }
        }

        /// <summary>The login screen up to the user name step, or with no school only to the school code step.</summary>
        private async Task<LoginViewModel> LoginScreenAsync(bool parent, string school)
        {
            await _fixture.StartAppAsync();
            var login = _fixture.ViewModel<LoginViewModel>();
            // The parent and staff entries lead to different login screens; the external-provider
            // option is checked on the staff one.
            await _fixture.Run(parent ? login.GoToParentLoginViewCommand : login.GoToStaffLoginViewCommand);
            await _fixture.Run(login.GoToTenancyViewCommand);
            // With no school the screen stays at the school code step, which is where the
            // forgot-school-code and external-provider tests begin.
            if (school != null)
            {
                login.TenancyName = school;
                await _fixture.Run(login.GoToLoginViewCommand);
            }

            return login;
        }

        [Fact]
        public async Task Forgot_school_code_and_forgot_password_mail_the_codes_and_the_reset_link()
        {
            var login = await LoginScreenAsync(true, null);
            await _fixture.Run(login.ForgotSchoolCodeCommand);
            var codes = _fixture.ViewModel<ForgotSchoolCodeViewModel>();
            // The send button stays disabled for an empty field and for text without an at sign;
            // it is enabled only once a plausible address is entered.
            Assert.False(codes.IsForgotSchoolCodeEnabled);
            codes.EmailAddress = "piet";
            Assert.False(codes.IsForgotSchoolCodeEnabled);
            codes.EmailAddress = "piet@mail.test";
            await _fixture.Run(codes.SendForgotSchoolCodeCommand);
            // Both assertions read the same last mail, so one mail must list every school where
            // the address has an account, each as its name followed by its code.
            Assert.Contains("De Regenboog: regenboog", LastMailTo("piet@mail.test"));
            Assert.Contains("Eikenhof: eikenhof", LastMailTo("piet@mail.test"));
            Assert.True(_fixture.Saw("The school code was sent to piet@mail.test."));

            login.TenancyName = "regenboog";
            await _fixture.Run(login.GoToLoginViewCommand);
            await _fixture.Run(login.ForgotPasswordCommand);
            var forgot = _fixture.ViewModel<ForgotPasswordViewModel>();
            // An unknown address only produces the message; the later assertions do not depend on
            // it.
            forgot.EmailAddress = "niemand@mail.test";
            await _fixture.Run(forgot.SendForgotPasswordCommand);
            Assert.True(_fixture.Saw("There is no user with this email address."));
            forgot.EmailAddress = "marie@mail.test";
            await _fixture.Run(forgot.SendForgotPasswordCommand);
            // The link in the mail points at the server's base URL, and this is the form
            // OpenLinkAsync later hands to the app.
            Assert.StartsWith(ApiUrlConfig.BaseUrl + "account/reset-password?c=", LastMailTo("marie@mail.test"));
            Assert.NotNull(UserOf("marie@mail.test").PasswordResetCode);
            // After the reset mail is requested the user is left on the login page.
            Assert.IsType<LoginView>(_fixture.Top);
        }

        [Fact]
        public async Task A_reset_link_sets_the_new_password_and_signs_in_once()
        {
            await _fixture.StartAppAsync();
            // A user made here, at school 1, keeps this test independent of passwords that other
            // tests change.
            var user = new User { Id = Store.NextId(), TenantId = 1, UserName = "lies", Name = "Lies", Surname = "Kok", EmailAddress = "lies@mail.test", Password = "Oud12345!", Roles = { "Carer" } };
            Store.Users.Add(user);
            await SendPasswordResetCodeAsync(1, "lies@mail.test");

            var link = LastMailTo("lies@mail.test");
            await OpenLinkAsync(link, typeof(ResetPasswordModalView));
            var reset = _fixture.ViewModel<ResetPasswordModalViewModel>();
            reset.NewPassword = "Nieuw123!";
            // The two entries differ by one character, so only the match check can fail here.
            reset.NewPasswordRepeat = "Nieuw124!";
            await _fixture.Run(reset.SendChangePasswordCommand);
            Assert.True(_fixture.Saw("PasswordsDontMatch"));
            // These two entries match but are too short, so only the length rule can fail here;
            // the assertion after these attempts shows that neither of them changed the stored
            // password.
            reset.NewPassword = reset.NewPasswordRepeat = "nieuw";
            await _fixture.Run(reset.SendChangePasswordCommand);
            Assert.True(_fixture.Saw("The password must be at least 8 characters long."));
            Assert.Equal("Oud12345!", user.Password);

            reset.NewPassword = reset.NewPasswordRepeat = "Nieuw123!";
            await _fixture.Run(reset.SendChangePasswordCommand);
            // A successful reset also signs the user in, so the app goes straight to the timeline
            // without a separate login.
            await _fixture.Until(() => _fixture.Top is TimelineView);
            Assert.Equal("Lies Kok", _fixture.Menu.UserNameAndSurname);
            Assert.Equal("Nieuw123!", user.Password);

            // The reset link can be used only once: reopening it shows the expired message and
            // leaves the password set in the previous step.
            await OpenLinkAsync(link, typeof(ResetPasswordModalView));
            reset = _fixture.ViewModel<ResetPasswordModalViewModel>();
            reset.NewPassword = reset.NewPasswordRepeat = "Ander123!";
            await _fixture.Run(reset.SendChangePasswordCommand);
            Assert.True(_fixture.Saw("The link has expired or was used already."));
            Assert.Equal("Nieuw123!", user.Password);
        }

        [Fact]
        public async Task A_reset_link_of_another_school_signs_in_there_and_the_next_login_goes_to_the_chosen_school()
        {
            // Being signed in at school 1 first shows that a link for school 2 switches the app to
            // that school.
            await _fixture.SignInAsync("regenboog", "marie", "Carer123!");
            await _fixture.Until(() => _fixture.Top is TimelineView);
            var piet = Store.Users.Single(u => u.TenantId == 2 && u.UserName == "piet");
            // The mail is requested at tenant 2, so the reset link is for the account at the other
            // school.
            await SendPasswordResetCodeAsync(2, "piet@mail.test");

            await OpenLinkAsync(LastMailTo("piet@mail.test"), typeof(ResetPasswordModalView));
            var reset = _fixture.ViewModel<ResetPasswordModalViewModel>();
            reset.NewPassword = reset.NewPasswordRepeat = "Eiken123!";
            await _fixture.Run(reset.SendChangePasswordCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.Menu.UserNameAndSurname == "Piet Jansen");
            Assert.Equal("Eiken123!", piet.Password);
            // The session now belongs to school 2, the school of the link, and not to the school
            // of the earlier sign-in.
            Assert.Equal(2, DependencyResolver.Resolve<IApplicationContext>().LoginInfo.Tenant.Id);

            // Signing in again through the login screen uses the school typed there, not the one
            // the reset link switched to.
            await _fixture.SignInAsync("regenboog", "marie", "Carer123!");
            await _fixture.Until(() => _fixture.Top is TimelineView && _fixture.Menu.UserNameAndSurname == "Marie Bakker");
        }

        [Fact]
        public async Task A_login_that_requires_a_new_password_asks_for_it_then_signs_in()
        {
            var login = await LoginScreenAsync(true, "regenboog");
            login.UserName = "eva";
            login.Password = "Tijdelijk1!";
            await _fixture.Run(login.LoginUserCommand);
            // A password that must be changed gives a reset code instead of tokens, so the app
            // asks for a new password before it signs in.
            Assert.True(_fixture.Saw("ChangePasswordToLogin"));
            var reset = _fixture.ViewModel<ResetPasswordModalViewModel>();
            reset.NewPassword = reset.NewPasswordRepeat = "Eva12345!";
            await _fixture.Run(reset.SendChangePasswordCommand);

            await _fixture.Until(() => _fixture.Top is TimelineView);
            Assert.Equal("Eva Dekker", _fixture.Menu.UserNameAndSurname);
            // Saving the new password clears the flag, so the next login goes straight in.
            Assert.False(UserOf("eva@mail.test").ShouldChangePasswordOnNextLogin);
            Assert.Equal("Eva12345!", UserOf("eva@mail.test").Password);
        }

        [Fact]
        public async Task A_confirmation_link_confirms_the_address_and_signs_in_once()
        {
            await _fixture.StartAppAsync();
            var user = new User { Id = Store.NextId(), TenantId = 1, UserName = "bas@mail.test", Name = "Bas", Surname = "Vos", EmailAddress = "bas@mail.test", Password = "Bas12345!", Roles = { "Carer" }, IsEmailConfirmed = false };
            Store.Users.Add(user);
            // The Session is given the app's base URL so that the link in the mail has a form
            // OpenLinkAsync can open in the app.
            AccountAppService.SendConfirmationLink(Store, new Session { BaseUrl = ApiUrlConfig.BaseUrl }, user);
            var link = LastMailTo("bas@mail.test");

            await OpenLinkAsync(link, typeof(ConfirmEmailView));
            // The page first shows the address as confirmed, and the sign-in follows after that,
            // so the test waits for each separately.
            await _fixture.Until(() => _fixture.ViewModel<ConfirmEmailViewModel>().Confirmed && _fixture.Saw("YouWillBeLoggedIn"));
            await _fixture.Until(() => DependencyResolver.Resolve<IApplicationContext>().LoginInfo?.User.Id == user.Id);
            Assert.True(user.IsEmailConfirmed);

            // ConfirmationLinkAuthenticate sets the confirmation code to null, so the second
            // opening of the same link is shown as an invalid code.
            await OpenLinkAsync(link, typeof(ConfirmEmailView));
            await _fixture.Until(() => _fixture.ViewModel<ConfirmEmailViewModel>().InvalidEmailConfirmationCode);
        }

        [Fact]
        public async Task A_carer_registers_with_an_activation_code_in_three_steps()
        {
            await _fixture.StartAppAsync();
            var login = _fixture.ViewModel<LoginViewModel>();
            await _fixture.Run(login.GoToParentLoginViewCommand);
            await _fixture.Run(login.RegisterDialogCommand);
            var register = _fixture.ViewModel<RegisterViewModel>();
            // An unknown code leaves the wizard on its first page and shows an error there.
            register.ActivationCode = "gxx-0000";
            await _fixture.Run(register.NextCommand);
            Assert.True(register.ShowFirstPage);
            Assert.Contains("activation code is unknown", register.ErrorMessage);

            // The code is typed in lower case while the group's Code is stored in upper case, and
            // the test expects the two to match.
            register.ActivationCode = "g5b-2026";
            await _fixture.Run(register.NextCommand);
            Assert.True(register.ShowSecondPage);
            Assert.Equal("De Regenboog", register.TenantName);
            register.CarerDto.Name = "Fleur";
            register.CarerDto.Surname = "de Wit";
            // Neither a malformed address nor a weak password creates a user; the user is made
            // only once the whole form is valid.
            register.CarerDto.EmailAddress = "fleur-at-mail";
            register.CarerDto.Password = "Sterk123!";
            register.TermsAccepted = true;
            await _fixture.Run(register.RegisterAndLinkCommand);
            Assert.True(_fixture.Saw("The EmailAddress field is not a valid e-mail address."));
            Assert.DoesNotContain(Store.Users, u => u.EmailAddress == "fleur-at-mail");

            register.CarerDto.EmailAddress = "fleur@mail.test";
            register.CarerDto.Password = "zwak";
            await _fixture.Run(register.RegisterAndLinkCommand);
            Assert.True(_fixture.Saw("The password must be at least 8 characters long."));
            Assert.DoesNotContain(Store.Users, u => u.EmailAddress == "fleur@mail.test");

            register.CarerDto.Password = "Sterk123!";
            await _fixture.Run(register.RegisterAndLinkCommand);
            // The third page is reached only after the account is created, the carer is added to
            // the group of the code and the confirmation mail is sent.
            Assert.True(register.ShowThirdPage);
            var user = UserOf("fleur@mail.test");
            Assert.Equal("Carer", Store.Groups.Single(g => g.Code == "G5B-2026").Members[user.Id]);
            Assert.Contains("account/confirm-email?c=", LastMailTo("fleur@mail.test"));
        }

        [Fact]
        public async Task An_invitation_link_registers_a_carer_into_its_group_once()
        {
            await _fixture.StartAppAsync();
            // An invitation code with no matching group or invitation shows the error page instead
            // of the form.
            await OpenLinkAsync(ApiUrlConfig.BaseUrl + "account/register?c=ONBEKENDEUITNODIGINGSCODEXXXXX", typeof(OnboardingRegisterView));
            Assert.True(_fixture.ViewModel<OnboardingRegisterViewModel>().ShowErrorPage);

            const string link = "account/register?c=UITNODIGINGREGENBOOGGROEPDRIEA";
            await OpenLinkAsync(ApiUrlConfig.BaseUrl + link, typeof(OnboardingRegisterView));
            var register = _fixture.ViewModel<OnboardingRegisterViewModel>();
            Assert.True(register.ShowRegisterForm);
            register.CarerDto.Name = "Joris";
            register.CarerDto.Surname = "Mulder";
            register.CarerDto.EmailAddress = "joris@mail.test";
            register.CarerDto.Password = "Joris123!";
            register.TermsAccepted = true;
            // Registering through an invitation also signs the new carer in, which is why the
            // timeline appears without a login step.
            await _fixture.Run(register.RegisterUserCommand);

            await _fixture.Until(() => _fixture.Top is TimelineView);
            Assert.Equal("Joris Mulder", _fixture.Menu.UserNameAndSurname);
            Assert.Equal("Carer", Store.Groups.Single(g => g.Id == 1).Members[UserOf("joris@mail.test").Id]);

            // The invitation is used up by the registration, so opening the same link again shows
            // the error page.
            await OpenLinkAsync(ApiUrlConfig.BaseUrl + link, typeof(OnboardingRegisterView));
            Assert.True(_fixture.ViewModel<OnboardingRegisterViewModel>().ShowErrorPage);
        }

        [Fact]
        public async Task A_carer_outside_any_group_links_a_child_with_its_code()
        {
            // A carer who is in no group starts on NotGroupMemberView instead of the timeline.
            await _fixture.SignInAsync("regenboog", "noor", "Carer123!");
            await _fixture.Until(() => _fixture.Top is NotGroupMemberView);
            await _fixture.Run(_fixture.ViewModel<NotGroupMemberViewModel>().GoToLinkGroupCommand);
            var link = _fixture.ViewModel<LinkChildViewModel>();
            // An unknown code marks the input as invalid and shows the error, and the wizard does
            // not move on.
            link.ActivationCode = "k-onbekend";
            await _fixture.Run(link.NextCommand);
            Assert.False(link.IsValid);
            Assert.Contains("activation code is unknown", link.ErrorMessage);

            link.ActivationCode = "k-daan";
            await _fixture.Run(link.NextCommand);
            // Once a child is linked the carer can see that child's groups, so the menu's first
            // item becomes the timeline and the app opens the children page.
            await _fixture.Until(() => _fixture.Top is MyChildrenView && _fixture.Menu.MainMenuItems.First().ViewType == typeof(TimelineView));
            var noor = UserOf("noor@mail.test");
            Assert.Contains(Store.ChildLinks, l => l.CarerId == noor.Id && l.PupilId == 6);
        }

        [Fact]
        public async Task The_registration_status_decides_the_screen_a_user_starts_on()
        {
            // The first screen after sign-in follows the RegistrationStatus and
            // RegistrationDeclinedGroupName values that UserConfiguration.Get puts into the custom
            // configuration of each user.
            await _fixture.SignInAsync("regenboog", "sanne", "Carer123!");
            await _fixture.Until(() => _fixture.Top is HoldOnView);
            await _fixture.Run(_fixture.ViewModel<HoldOnViewModel>().GoToLinkGroupCommand);
            Assert.IsType<LinkChildView>(_fixture.Top);

            await _fixture.SignInAsync("regenboog", "tom", "Carer123!");
            await _fixture.Until(() => _fixture.Top is RejectedGroupMemberView);
            // The rejection message names the group whose request was declined, taken from
            // RegistrationDeclinedGroupName.
            Assert.Equal("Your request to join Groep 5B was turned down.", _fixture.ViewModel<RejectedGroupMemberViewModel>().RejectedGroupMemberMessage);

            await _fixture.SignInAsync("regenboog", "kees", "Teacher123!", false);
            await _fixture.Until(() => _fixture.Top is WelcomeCreateGroupView);
            await _fixture.Run(_fixture.ViewModel<WelcomeCreateGroupViewModel>().GoToCreateGroupCommand);
            await _fixture.Until(() => _fixture.Top is CreateGroupView);

            // CanCreateGroup follows AllowCreateGroup, which UserConfiguration.Get sets to false
            // only when the school's create-group setting limits group creation to admins.
            await DependencyResolver.Resolve<INavigationService>().SetDetailPageAsync(typeof(UserWelcomeView));
            var welcome = _fixture.ViewModel<UserWelcomeViewModel>();
            Assert.True(welcome.CanCreateGroup);
            await _fixture.Run(welcome.GoToTimelineViewCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView);
        }

        [Fact]
        public async Task Staff_sign_in_through_the_external_provider_and_choose_the_school()
        {
            var login = await LoginScreenAsync(false, null);
            Assert.True(login.LoginWithMooActive);
            // Each queued answer feeds one step of the external sign-in that asks for input; an
            // address with no account at any school ends that attempt with the no-school message.
            _fixture.Answers.Enqueue("niemand@mail.test");
            await _fixture.Run(login.MooLoginUserCommand);
            await _fixture.Until(() => _fixture.Saw("NoSchoolWappsTenantKnown"));

            // The second attempt needs two answers: the redirect carrying the code, and then the
            // choice between the schools where that address has an account.
            _fixture.Answers.Enqueue("nl.ralvavik.schoolapp2:/oauth2redirect?code=piet@mail.test");
            _fixture.Answers.Enqueue("Eikenhof");
            await _fixture.Run(login.MooLoginUserCommand);
            await _fixture.Until(() => _fixture.Top is TimelineView);
            // Both schools are offered, and the session ends up at the school picked from the
            // queued answers.
            Assert.True(_fixture.Saw("De Regenboog"));
            Assert.Equal("eikenhof", DependencyResolver.Resolve<IApplicationContext>().LoginInfo.Tenant.TenancyName);
        }

        [Fact]
        public async Task Password_complexity_lists_every_rule_a_password_breaks()
        {
            await _fixture.StartAppAsync();
            var accounts = DependencyResolver.Resolve<IAccountService>();
            // Every broken rule is reported: a password that is too short and has no digit shows
            // both the digit hint and the length message.
            Assert.False(await accounts.CheckPasswordForComplexity("abc"));
            Assert.True(_fixture.Saw("PasswordComplexity_RequireDigit_Hint"));
            Assert.True(_fixture.Saw("The password needs at least 8 characters."));
            // Eight characters including a digit pass, so a special character is not required.
            Assert.True(await accounts.CheckPasswordForComplexity("Sterk123"));
        }
    }
}
