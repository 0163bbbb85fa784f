// Stand-in for the backend: the school's users and the assessment of staff who signed up themselves.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Authorization.Users.Dto;
using Ralvavik.Belnetix.Users;

namespace StandIn.Server
{
    public class UserListAppService : AppServiceBase, IUserListAppService
    {
        public Task<List<PendingSelfRegisteredUserListDto>> GetPendingSelfRegisteredUsers()
        {
            CheckPermission("Pages.Administration.Groups");
            return Task.FromResult(Pending()
                .OrderBy(u => u.Name).ThenBy(u => u.Surname)
                .Select(u => new PendingSelfRegisteredUserListDto { Id = u.Id, Name = u.FullName })
                .ToList());
        }

        /// <summary>Approved users may use the school from their next start; rejected ones are told so.</summary>
        public Task AssessStartWithDcUser(List<PendingSelfRegisteredUserListDto> input)
        {
            CheckPermission("Pages.Administration.Groups");
            var tenant = Store.Tenants.First(t => t.Id == CurrentUser.TenantId);
            foreach (var item in input)
            {
                var user = Pending().FirstOrDefault(u => u.Id == item.Id);
                if (user != null)
                {
                    user.RegistrationStatus = item.IsApproved ? "Accepted" : "Declined";
                    Store.SendMail(user.EmailAddress, item.IsApproved ? "Welcome to " + tenant.Name : "Your registration at " + tenant.Name,
                        item.IsApproved ? "Your account has been approved; you can now sign in with school code " + tenant.TenancyName + "." : "Your registration has been declined by the school.");
                }
            }

            return Task.CompletedTask;
        }

        public Task<PagedResultDto<UserListDto>> GetUsers(PagedResultRequestDto input)
        {
            CheckPermission("Pages.Administration.Users");
            var users = Store.Users.Where(u => u.TenantId == CurrentUser.TenantId).OrderBy(u => u.Name).ThenBy(u => u.Surname).ToList();
            return Task.FromResult(new PagedResultDto<UserListDto>(users.Count, users.Skip(input.SkipCount).Take(input.MaxResultCount)
                .Select(u => new UserListDto { Id = u.Id, Name = u.Name, Surname = u.Surname, UserName = u.UserName, EmailAddress = u.EmailAddress })
                .ToList()));
        }

        /// <summary>Self-registered staff; carers waiting for a teacher to let them into a group are not theirs to assess.</summary>
        private IEnumerable<User> Pending()
        {
            return Store.Users.Where(u => u.TenantId == CurrentUser.TenantId && u.RegistrationStatus == "Pending"
                && !Store.GroupRequests.Any(r => r.UserId == u.Id && r.Status == "Pending"));
        }
    }
}
