// Stand-in for the backend's session: the school from the Abp.TenantId header and the user from
// the bearer token.
using System.Linq;
using Abp.Authorization;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public class Session
    {
        public Store Store { get; private set; }

        public int? TenantId { get; set; }

        public User User { get; set; }

        /// <summary>The address the app reached this server at, ending in a slash.</summary>
        public string BaseUrl { get; set; }

        public static Session From(HttpRequest request, Store store)
        {
            var session = new Session { Store = store, BaseUrl = request.Scheme + "://" + request.Host + "/" };
            if (int.TryParse(request.Headers["Abp.TenantId"], out var tenantId))
            {
                session.TenantId = tenantId;
            }

            var authorization = request.Headers.Authorization.ToString();
            if (authorization.StartsWith("Bearer ", System.StringComparison.OrdinalIgnoreCase))
            {
                if (!store.Tokens.TryGetValue(authorization.Substring(7).Trim(), out var userId))
                {
                    throw new AbpAuthorizationException("Your session has expired.");
                }

                session.User = store.Users.First(u => u.Id == userId);
                session.TenantId = session.User.TenantId;
            }

            return session;
        }

        /// <summary>The signed-in user; a call without one is refused.</summary>
        public User RequireUser()
        {
            return User ?? throw new AbpAuthorizationException("You must sign in first.");
        }
    }
}
