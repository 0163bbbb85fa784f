/*
 * Maps IMeetingPlannerViewAdminAppService onto api/services/app/MeetingPlannerViewAdmin/{method}.
 * The round list is a paged GET whose input fields become query parameters.
 */
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.MeetingPlanner;
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyMeetingPlannerViewAdminAppService : ProxyAppServiceBase, IMeetingPlannerViewAdminAppService
    {
        public Task<PagedResultDto<RoundListOutputDto>> GetRounds(RoundListInputDto input) => GetAsync<PagedResultDto<RoundListOutputDto>>("GetRounds", input);
    }
}
