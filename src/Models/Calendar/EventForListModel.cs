using System;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Calendar.Dto;

namespace Ralvavik.Belnetix.Models.Calendar
{
    [AutoMapFrom(typeof(EventForListDto))]
    public class EventForListModel : EventForListDto
    {
        /// <summary>
        /// An event for several groups offers the list of them.
        /// </summary>
        public bool ShowGroupListModalButton => Groups != null && Groups.Count > 1;

        /// <summary>
        /// The server's UTC times as the user entered them, in local time.
        /// </summary>
        public DateTime StartDateLocal => StartDate.ToLocalTime();

        public DateTime EndDateLocal => EndDate.ToLocalTime();
    }
}
