/*
 * Maps IMeetingPlannerViewCarerAppService onto api/services/app/MeetingPlannerViewCarer/{method}.
 * Meetings are read with a GET, and a slot change is a JSON POST that returns the updated meeting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralvavik.Belnetix.MeetingPlanner;
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyMeetingPlannerViewCarerAppService : ProxyAppServiceBase, IMeetingPlannerViewCarerAppService
    {
        public Task<List<CarerMeetingOutputDto>> GetCarerMeetings() => GetAsync<List<CarerMeetingOutputDto>>("GetCarerMeetings");

        public Task<CarerMeetingOutputDto> EditMeetingSlot(UpdateMeetingInputDto input) => PostAsync<CarerMeetingOutputDto>("EditMeetingSlot", input);
    }
}
