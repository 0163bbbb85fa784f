/*
 * Meeting-planner contracts split by view: a role check, the carer's meetings and slot choice, the
 * admin's paged round list, and the overview of one round's planned meetings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Dto;
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace Ralvavik.Belnetix.MeetingPlanner
{
    public interface IMeetingPlannerAppService : IApplicationService
    {
        Task<CheckRoleOutputDto> CheckRole();
    }

    public interface IMeetingPlannerViewCarerAppService : IApplicationService
    {
        Task<List<CarerMeetingOutputDto>> GetCarerMeetings();

        /// <summary>
        /// Books the slot, or frees it when SlotId is null; returns the meeting as it now is.
        /// </summary>
        Task<CarerMeetingOutputDto> EditMeetingSlot(UpdateMeetingInputDto input);
    }

    public interface IMeetingPlannerViewAdminAppService : IApplicationService
    {
        Task<PagedResultDto<RoundListOutputDto>> GetRounds(RoundListInputDto input);
    }

    public interface IMeetingPlannerRoundOpenAppService : IApplicationService
    {
        /// <summary>
        /// Takes the round id directly rather than wrapped in a DTO.
        /// </summary>
        Task<PlannedMeetingsOverviewDto> GetPlannedMeetingsOverviewForRound(long roundId);
    }
}
