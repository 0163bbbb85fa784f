using Abp.AutoMapper;
using Ralvavik.Belnetix.Calendar.Dto;

namespace Ralvavik.Belnetix.Models.Calendar
{
    [AutoMapFrom(typeof(CalendarGroupDto))]
    public class CalendarGroupModel : CalendarGroupDto
    {
        /// <summary>
        /// False for a group the event is linked to but the user may not change.
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// The entry that stands for all groups.
        /// </summary>
        public bool AllGroups { get; set; }
    }
}
