/*
 * Pairs a title with one date's slot overview for grouped meeting-planner lists.
 */
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace Ralvavik.Belnetix.Models.MeetingPlanner
{
    public class MeetingPlannerSlotDateModel
    {
        public string Title { get; set; }
        public MeetingPlannerTeacherDetailModel SlotDate { get; set; }

    }
}
