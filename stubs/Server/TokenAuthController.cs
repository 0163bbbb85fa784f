// Stand-in for the backend's token endpoints (api/TokenAuth/...).
using System;
using System.Linq;
using Abp.UI;

namespace StandIn.Server
{
    public partial class TokenAuthController
    {
        private readonly Store _store;
        private readonly Session _session;

        public TokenAuthController(Store store, Session session)
        {
            _store = store;
            _session = session;
        }

        public class AuthenticateModel
        {
            public string UserNameOrEmailAddress { get; set; }

            public string Password { get; set; }
        }

        /// <summary>
        /// Signs in at the school of the Abp.TenantId header. A user who must change the password
        /// gets a reset code instead of tokens.
        /// </summary>
        public object Authenticate(AuthenticateModel model)
        {
            var user = _store.Users.FirstOrDefault(u => u.TenantId == _session.TenantId
                && (string.Equals(u.UserName, model.UserNameOrEmailAddress, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(u.EmailAddress, model.UserNameOrEmailAddress, StringComparison.OrdinalIgnoreCase)));
            if (user == null || user.Password != model.Password)
            {
                throw new UserFriendlyException("Login failed!", "Invalid user name or password");
            }

            if (user.ShouldChangePasswordOnNextLogin)
            {
                user.PasswordResetCode = Guid.NewGuid().ToString("N");
                return new { shouldResetPassword = true, passwordResetCode = user.PasswordResetCode, userId = user.Id };
            }

            return IssueTokens(user);
        }

        /// <summary>Signs in the user a confirmation link is for.</summary>
        public object ConfirmationLinkAuthenticate(Ralvavik.Belnetix.Authorization.Accounts.Dto.ActivateEmailInput input)
        {
            var user = AccountAppService.FindByConfirmationLink(_store, input.c);
            user.EmailConfirmationCode = null;
            return IssueTokens(user);
        }

        public object IssueTokens(User user)
        {
            var token = Guid.NewGuid().ToString("N");
            _store.Tokens[token] = user.Id;
            return new
            {
                accessToken = token,
                expireInSeconds = 86400,
                refreshToken = Guid.NewGuid().ToString("N"),
                refreshTokenExpireDate = DateTime.Now.AddDays(30),
                userId = user.Id
            };
        }
    }
}
