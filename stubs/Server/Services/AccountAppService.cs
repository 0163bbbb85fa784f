// Stand-in for the backend: school codes, password recovery and reset, email confirmation.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Abp.Runtime.Security;
using Abp.UI;
using Ralvavik.Belnetix.Authorization.Accounts;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;

namespace StandIn.Server
{
    public class AccountAppService : AppServiceBase, IAccountAppService
    {
        public Task<IsTenantAvailableOutput> IsTenantAvailable(IsTenantAvailableInput input)
        {
            var tenant = Store.Tenants.FirstOrDefault(t => string.Equals(t.TenancyName, input.TenancyName, StringComparison.OrdinalIgnoreCase));
            var output = tenant == null
                ? new IsTenantAvailableOutput { State = TenantAvailabilityState.NotFound }
                : new IsTenantAvailableOutput { State = tenant.IsActive ? TenantAvailabilityState.Available : TenantAvailabilityState.InActive, TenantId = tenant.Id, Name = tenant.Name };
            return Task.FromResult(output);
        }

        /// <summary>Mails a reset link to the user with that address at the school.</summary>
        public Task SendPasswordResetCode(SendPasswordResetCodeInput input)
        {
            var user = Store.Users.FirstOrDefault(u => u.TenantId == Session.TenantId && string.Equals(u.EmailAddress, input.EmailAddress, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                throw new UserFriendlyException("There is no user with this email address.");
            }

            user.PasswordResetCode = Guid.NewGuid().ToString("N");
            var c = SimpleStringCipher.Instance.Encrypt("userId=" + user.Id + "&resetCode=" + user.PasswordResetCode);
            Store.SendMail(user.EmailAddress, "Reset your password", Session.BaseUrl + "account/reset-password?c=" + HttpUtility.UrlEncode(c));
            return Task.CompletedTask;
        }

        /// <summary>Mails the codes of every school where the address has an account.</summary>
        public Task SendSchoolCodesForEmailAddress(SendSchoolCodesInput input)
        {
            var codes = Store.Users.Where(u => string.Equals(u.EmailAddress, input.EmailAddress, StringComparison.OrdinalIgnoreCase))
                .Select(u => Store.Tenants.First(t => t.Id == u.TenantId))
                .Select(t => t.Name + ": " + t.TenancyName).Distinct().ToList();
            if (codes.Count == 0)
            {
                throw new UserFriendlyException("There is no account with this email address.");
            }

            Store.SendMail(input.EmailAddress, "Your school codes", string.Join(Environment.NewLine, codes));
            return Task.CompletedTask;
        }

        public Task ActivateEmail(ActivateEmailInput input)
        {
            FindByConfirmationLink(Store, input.c).IsEmailConfirmed = true;
            return Task.CompletedTask;
        }

        public Task<ResetPasswordOutput> ResetPasswordMobile(ResetPasswordInput input)
        {
            var user = Store.Users.FirstOrDefault(u => u.Id == input.UserId);
            if (user == null || user.PasswordResetCode == null || user.PasswordResetCode != input.ResetCode)
            {
                throw new UserFriendlyException("Invalid password reset code.", "The link has expired or was used already.");
            }

            var problem = ProfileAppService.PasswordProblem(input.Password);
            if (problem != null)
            {
                throw new UserFriendlyException(problem);
            }

            user.Password = input.Password;
            user.PasswordResetCode = null;
            user.ShouldChangePasswordOnNextLogin = false;
            return Task.FromResult(new ResetPasswordOutput { EmailAddress = user.EmailAddress ?? user.UserName, TenantId = user.TenantId });
        }

        /// <summary>
        /// The user a confirmation link is for: c holds "userId=..&amp;confirmationCode=..",
        /// encrypted with Abp's SimpleStringCipher.
        /// </summary>
        public static User FindByConfirmationLink(Store store, string c)
        {
            string text;
            try
            {
                text = SimpleStringCipher.Instance.Decrypt(c);
            }
            catch (Exception)
            {
                throw new UserFriendlyException("Invalid confirmation link.");
            }

            var query = HttpUtility.ParseQueryString(text);
            var user = store.Users.FirstOrDefault(u => u.Id.ToString() == query["userId"]);
            if (user == null || user.EmailConfirmationCode == null || user.EmailConfirmationCode != query["confirmationCode"])
            {
                throw new UserFriendlyException("Invalid confirmation link.");
            }

            return user;
        }

        /// <summary>Mails the link that confirms the user's address.</summary>
        public static void SendConfirmationLink(Store store, Session session, User user)
        {
            user.EmailConfirmationCode = Guid.NewGuid().ToString("N");
            var c = SimpleStringCipher.Instance.Encrypt("userId=" + user.Id + "&confirmationCode=" + user.EmailConfirmationCode);
            store.SendMail(user.EmailAddress, "Confirm your email address", session.BaseUrl + "account/confirm-email?c=" + HttpUtility.UrlEncode(c));
        }
    }
}
