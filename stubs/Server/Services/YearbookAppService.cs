// Stand-in for the backend: the yearbook, a page of the user's school and groups served from here.
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.Yearbook;
using Ralvavik.Belnetix.Yearbook.Dto;

namespace StandIn.Server
{
    public class YearbookAppService : AppServiceBase, IYearbookAppService
    {
        /// <summary>The token sent must be the caller's own; the answer is the address of their yearbook page.</summary>
        public Task<string> OpenKlasboek(UserDataDto input)
        {
            CheckPermission("Pages.Yearbook");
            var user = CurrentUser;
            if (input?.AccessToken == null || !Store.Tokens.TryGetValue(input.AccessToken, out var userId) || userId != user.Id)
            {
                throw new UserFriendlyException("The yearbook could not be opened: sign in again.");
            }

            var tenant = Store.Tenants.First(t => t.Id == user.TenantId);
            var groups = Store.Groups.Where(g => g.TenantId == tenant.Id && (user.IsAdmin || g.Members.ContainsKey(user.Id)))
                .Select(g => "<li>" + WebUtility.HtmlEncode(g.Name) + "</li>");
            var page = "<html><body><h1>" + WebUtility.HtmlEncode("Yearbook " + tenant.Name) + "</h1><p>" + WebUtility.HtmlEncode(user.FullName)
                + "</p><ul>" + string.Concat(groups) + "</ul></body></html>";
            return Task.FromResult(Files.Url(Session, Files.Add(Store, "yearbook.html", Encoding.UTF8.GetBytes(page))));
        }
    }
}
