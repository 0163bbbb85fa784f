/*
 * Maps IMeetingPlannerAppService onto api/services/app/MeetingPlanner/{method}; CheckRole is a GET
 * with no input.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.Dto;
using Ralvavik.Belnetix.MeetingPlanner;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyMeetingPlannerAppService : ProxyAppServiceBase, IMeetingPlannerAppService
    {
        public Task<CheckRoleOutputDto> CheckRole() => GetAsync<CheckRoleOutputDto>("CheckRole");
    }
}
