/*
 * Contracts for the meeting planner. Carers get their meetings with a registration window,
 * selectable slots and the booked slot, and choose or clear a slot through UpdateMeetingInputDto.
 * Admins page the rounds of a group. A round's overview nests slot dates, then slots, then the
 * booked meeting.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.MeetingPlanner.Dto
{
    public class CarerMeetingOutputDto : EntityDto<long>
    {
        public long? SlotId { get; set; }

        public bool HasSlotId { get; set; }

        public bool CanRegisterAndNoSlotId { get; set; }

        public bool AfterRegisterDate { get; set; }

        public DateTime RegistrationStartDate { get; set; }

        public DateTime RegistrationEndDate { get; set; }

        /// <summary>
        /// The slots the carer can choose from.
        /// </summary>
        public List<SlotOutputDto> Slots { get; set; }

        /// <summary>
        /// The booked slot, null when none.
        /// </summary>
        public SlotOutputDto SelectedSlot { get; set; }
    }

    public class SlotOutputDto : EntityDto<long>
    {
        public string SlotDescription { get; set; }
    }

    public class UpdateMeetingInputDto
    {
        public long MeetingId { get; set; }

        /// <summary>
        /// A null value clears the booking, as EditMeetingSlot describes.
        /// </summary>
        public long? SlotId { get; set; }
    }

    /// <summary>
    /// Pages the rounds of one group; GroupId is required and not nullable.
    /// </summary>
    public class RoundListInputDto : PagedResultRequestDto
    {
        public long GroupId { get; set; }
    }

    public class RoundListOutputDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string DisplayState { get; set; }

        /// <summary>
        /// Both dates are nullable, so a round may be listed without them.
        /// </summary>
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }

    public class PlannedMeetingsOverviewDto
    {
        public string Name { get; set; }

        public List<OverviewSlotDateDto> SlotDates { get; set; }
    }

    public class OverviewSlotDateDto
    {
        public DateTime Date { get; set; }

        public List<OverviewRoundSlotDto> Slots { get; set; }
    }

    public class OverviewRoundSlotDto
    {
        public OverviewMeetingDto Meeting { get; set; }

        public bool IsLocked { get; set; }

        /// <summary>
        /// Times arrive as ready-made strings, while the date sits on the enclosing
        /// OverviewSlotDateDto.
        /// </summary>
        public string StartTimeString { get; set; }

        public string EndTimeString { get; set; }

        public string TeacherFullName { get; set; }

        public string Location { get; set; }
    }

    /// <summary>
    /// The meeting booked in a slot.
    /// </summary>
    public class OverviewMeetingDto
    {
        public string StudentFullName { get; set; }
    }
}
