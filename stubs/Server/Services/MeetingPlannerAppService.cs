// Stand-in for the backend: which meeting planner lists the user gets.
using System.Threading.Tasks;
using Ralvavik.Belnetix.Dto;
using Ralvavik.Belnetix.MeetingPlanner;

namespace StandIn.Server
{
    public class MeetingPlannerAppService : AppServiceBase, IMeetingPlannerAppService
    {
        public Task<CheckRoleOutputDto> CheckRole()
        {
            CheckPermission("Pages.MeetingPlanner");
            return Task.FromResult(Store.CheckRole(CurrentUser));
        }
    }
}
