// Stand-in for the backend: the meeting rounds a teacher or admin sees, paged.
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.MeetingPlanner;
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace StandIn.Server
{
    public class MeetingPlannerViewAdminAppService : AppServiceBase, IMeetingPlannerViewAdminAppService
    {
        /// <summary>A GroupId of zero or less means every group.</summary>
        public Task<PagedResultDto<RoundListOutputDto>> GetRounds(RoundListInputDto input)
        {
            CheckPermission("Pages.MeetingPlanner");
            var rounds = MeetingRound.VisibleTo(Store, CurrentUser)
                .Where(r => input.GroupId <= 0 || r.GroupId == input.GroupId)
                .OrderByDescending(r => r.RegistrationStartDate)
                .ToList();
            var items = rounds.Skip(input.SkipCount).Take(input.MaxResultCount).Select(r => new RoundListOutputDto
            {
                Id = r.Id,
                Name = r.Name,
                DisplayState = Store.Texts.TryGetValue(r.State, out var text) ? text : r.State,
                StartDate = r.RegistrationStartDate,
                EndDate = r.EndDate
            }).ToList();
            return Task.FromResult(new PagedResultDto<RoundListOutputDto>(rounds.Count, items));
        }
    }
}
