// Stand-in for the backend: a carer's meetings and the slot they book for each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.MeetingPlanner;
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace StandIn.Server
{
    public class MeetingPlannerViewCarerAppService : AppServiceBase, IMeetingPlannerViewCarerAppService
    {
        public Task<List<CarerMeetingOutputDto>> GetCarerMeetings()
        {
            CheckPermission("Pages.MeetingPlanner");
            var user = CurrentUser;
            return Task.FromResult(Store.MeetingRounds.Where(r => r.TenantId == user.TenantId && !r.IsConcept)
                .OrderBy(r => r.RegistrationStartDate)
                .SelectMany(r => r.Meetings.Where(m => m.CarerId == user.Id).Select(m => ToDto(r, m)))
                .ToList());
        }

        public Task<CarerMeetingOutputDto> EditMeetingSlot(UpdateMeetingInputDto input)
        {
            CheckPermission("Pages.MeetingPlanner");
            var user = CurrentUser;
            var round = Store.MeetingRounds.FirstOrDefault(r => r.TenantId == user.TenantId && !r.IsConcept && r.Meetings.Any(m => m.Id == input.MeetingId && m.CarerId == user.Id))
                ?? throw new UserFriendlyException("This meeting does not exist.");
            var meeting = round.Meetings.First(m => m.Id == input.MeetingId);
            if (!round.RegistrationOpen)
            {
                throw new UserFriendlyException("You can only choose a slot between " + round.RegistrationStartDate.ToLocalTime().ToString("dd-MM-yyyy HH:mm") + " and " + round.RegistrationEndDate.ToLocalTime().ToString("dd-MM-yyyy HH:mm") + ".");
            }

            if (input.SlotId.HasValue && input.SlotId != meeting.SlotId)
            {
                var slot = round.Slots.FirstOrDefault(s => s.Id == input.SlotId) ?? throw new UserFriendlyException("This slot does not exist.");
                if (slot.IsLocked)
                {
                    throw new UserFriendlyException("This slot is not available.");
                }

                if (round.Meetings.Any(m => m.SlotId == slot.Id))
                {
                    throw new UserFriendlyException("This slot has already been taken by someone else. Please choose another one.");
                }
            }

            meeting.SlotId = input.SlotId;
            return Task.FromResult(ToDto(round, meeting));
        }

        /// <summary>The slots offered are the free ones and the meeting's own.</summary>
        private static CarerMeetingOutputDto ToDto(MeetingRound round, Meeting meeting)
        {
            return new CarerMeetingOutputDto
            {
                Id = meeting.Id,
                SlotId = meeting.SlotId,
                HasSlotId = meeting.SlotId.HasValue,
                CanRegisterAndNoSlotId = round.RegistrationOpen && !meeting.SlotId.HasValue,
                AfterRegisterDate = DateTime.UtcNow > round.RegistrationEndDate,
                RegistrationStartDate = round.RegistrationStartDate,
                RegistrationEndDate = round.RegistrationEndDate,
                Slots = round.Slots.Where(s => s.Id == meeting.SlotId || (!s.IsLocked && round.Meetings.All(m => m.SlotId != s.Id)))
                    .OrderBy(s => s.StartDate)
                    .Select(s => new SlotOutputDto { Id = s.Id, SlotDescription = s.Description })
                    .ToList(),
                SelectedSlot = round.Slots.Where(s => s.Id == meeting.SlotId).Select(s => new SlotOutputDto { Id = s.Id, SlotDescription = s.Description }).FirstOrDefault()
            };
        }
    }
}
