// Stand-in for the backend: who is signed in.
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Sessions;
using Ralvavik.Belnetix.Sessions.Dto;

namespace StandIn.Server
{
    public class SessionAppService : AppServiceBase, ISessionAppService
    {
        public Task<GetCurrentLoginInformationsOutput> GetCurrentLoginInformations()
        {
            var user = CurrentUser;
            var tenant = Store.Tenants.First(t => t.Id == user.TenantId);
            return Task.FromResult(new GetCurrentLoginInformationsOutput
            {
                User = new UserLoginInfoDto
                {
                    Id = user.Id,
                    Name = user.Name,
                    UserName = user.UserName,
                    FullName = user.FullName,
                    EmailAddress = user.EmailAddress,
                    ProfilePictureUrl = ProfilePictures.Url(Session, user),
                    IsDefaultProfilePicture = user.ProfilePictureId == null
                },
                Tenant = new TenantLoginInfoDto { Id = tenant.Id, TenancyName = tenant.TenancyName, Name = tenant.Name }
            });
        }
    }
}
