/*
 * Maps IMeetingPlannerRoundOpenAppService onto api/services/app/MeetingPlannerRoundOpen/{method}.
 * The round id is sent as the query parameter roundId.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.MeetingPlanner;
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyMeetingPlannerRoundOpenAppService : ProxyAppServiceBase, IMeetingPlannerRoundOpenAppService
    {
        public Task<PlannedMeetingsOverviewDto> GetPlannedMeetingsOverviewForRound(long roundId) => GetAsync<PlannedMeetingsOverviewDto>("GetPlannedMeetingsOverviewForRound", new { roundId });
    }
}
