/*
 * Declares the single call that returns the current user and tenant login information.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.Sessions.Dto;

namespace Ralvavik.Belnetix.Sessions
{
    public interface ISessionAppService : IApplicationService
    {
        Task<GetCurrentLoginInformationsOutput> GetCurrentLoginInformations();
    }
}
