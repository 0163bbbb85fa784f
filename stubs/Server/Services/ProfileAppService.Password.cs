// Stand-in for the backend: changing the signed-in user's password under the password rules.
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;

namespace StandIn.Server
{
    public partial class ProfileAppService
    {
        public Task ChangePassword(ChangePasswordInput input)
        {
            var user = CurrentUser;
            // This stub keeps and compares the password as plain text, whereas an ABP backend
            // checks the current password against a stored hash and saves only the hash of the new
            // one.
            if (user.Password != input.CurrentPassword)
            {
                throw new UserFriendlyException("Your current password is not correct.");
            }

            var problem = PasswordProblem(input.NewPassword);
            if (problem != null)
            {
                throw new UserFriendlyException(problem);
            }

            user.Password = input.NewPassword;
            return Task.CompletedTask;
        }

        /// <summary>What the password lacks under <see cref="PasswordRules"/>; null when it meets them.</summary>
        public static string PasswordProblem(string password)
        {
            var rules = PasswordRules;
            password = password ?? "";
            return password.Length < rules.RequiredLength ? "The password must be at least " + rules.RequiredLength + " characters long."
                : rules.RequireDigit && !password.Any(char.IsDigit) ? "The password must contain a digit."
                : rules.RequireLowercase && !password.Any(char.IsLower) ? "The password must contain a lowercase letter."
                : rules.RequireUppercase && !password.Any(char.IsUpper) ? "The password must contain an uppercase letter."
                : rules.RequireNonAlphanumeric && password.All(char.IsLetterOrDigit) ? "The password must contain a character that is not a letter or digit."
                : null;
        }
    }
}
