// Stand-in for the backend: base of the in-memory app services.
using System.Linq;
using Abp.UI;

namespace StandIn.Server
{
    public abstract class AppServiceBase
    {
        public Store Store { get; set; }

        public Session Session { get; set; }

        protected User CurrentUser => Session.RequireUser();

        protected bool IsGranted(string permission)
        {
            return Session.User != null && Session.User.Roles.Any(r => Store.Roles.TryGetValue(r, out var granted) && granted.Contains(permission));
        }

        protected void CheckPermission(string permission)
        {
            if (!IsGranted(permission))
            {
                // ABP's permission checks throw AbpAuthorizationException; this stub throws
                // UserFriendlyException instead.
                throw new UserFriendlyException("You are not allowed to do this: " + permission);
            }
        }
    }
}
