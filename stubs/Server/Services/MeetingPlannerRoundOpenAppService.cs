// Stand-in for the backend: one round's slots by date, with who booked them.
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.MeetingPlanner;
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace StandIn.Server
{
    public class MeetingPlannerRoundOpenAppService : AppServiceBase, IMeetingPlannerRoundOpenAppService
    {
        public Task<PlannedMeetingsOverviewDto> GetPlannedMeetingsOverviewForRound(long roundId)
        {
            CheckPermission("Pages.MeetingPlanner");
            var round = MeetingRound.Find(MeetingRound.VisibleTo(Store, CurrentUser), roundId);
            if (round.IsConcept)
            {
                throw new UserFriendlyException("This round is still a concept.");
            }

            return Task.FromResult(new PlannedMeetingsOverviewDto
            {
                Name = round.Name,
                SlotDates = round.Slots.OrderBy(s => s.StartDate).GroupBy(s => s.StartDate.ToLocalTime().Date).Select(day => new OverviewSlotDateDto
                {
                    Date = day.Key,
                    Slots = day.Select(s => new OverviewRoundSlotDto
                    {
                        Meeting = round.Meetings.Where(m => m.SlotId == s.Id)
                            .Select(m => new OverviewMeetingDto { StudentFullName = Store.Users.First(u => u.Id == m.PupilId).FullName }).FirstOrDefault(),
                        IsLocked = s.IsLocked,
                        StartTimeString = s.StartDate.ToLocalTime().ToString("HH:mm"),
                        EndTimeString = s.EndDate.ToLocalTime().ToString("HH:mm"),
                        TeacherFullName = Store.Users.FirstOrDefault(u => u.Id == s.TeacherId)?.FullName,
                        Location = s.Location
                    }).ToList()
                }).ToList()
            });
        }
    }
}
