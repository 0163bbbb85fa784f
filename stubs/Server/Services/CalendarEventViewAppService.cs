// Stand-in for the backend: the calendar of the user's groups by month, and the feed address.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Calendar;
using Ralvavik.Belnetix.Calendar.Dto;

namespace StandIn.Server
{
    public class CalendarEventViewAppService : AppServiceBase, ICalendarEventViewAppService
    {
        public Task<CalendarMetadataDto> GetMetadataForEventList(CalendarMetadataInputDto input)
        {
            CheckPermission("Pages.Calendar");
            return Task.FromResult(new CalendarMetadataDto
            {
                Groups = CalendarEvent.GroupsOf(Store, CurrentUser)
                    .Select(g => new ComboboxItemDto(g.Id.ToString(), g.Name) { IsSelected = g.Id == input.GroupId }).ToList()
            });
        }

        /// <summary>The events that overlap the month (in the server's local time), of one group or all the user's.</summary>
        public Task<GetEventsForListOutputDto> GetEventsForList(GetEventsForListInputDto input)
        {
            CheckPermission("Pages.Calendar");
            var month = input.SelectedMonth.Kind == DateTimeKind.Utc ? input.SelectedMonth.ToLocalTime() : input.SelectedMonth;
            var start = new DateTime(month.Year, month.Month, 1, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();
            var end = new DateTime(month.Year, month.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(1).ToUniversalTime();
            var events = CalendarEvent.VisibleTo(Store, CurrentUser)
                .Where(e => input.GroupId == null || e.ForAllGroups || e.GroupIds.Contains(input.GroupId.Value))
                .Where(e => e.StartDate < end && e.EndDate >= start)
                .OrderBy(e => e.StartDate)
                .Select(e => new EventForListDto
                {
                    Id = e.Id,
                    Title = e.Title,
                    StartDate = e.StartDate,
                    EndDate = e.EndDate,
                    Groups = e.ForAllGroups
                        ? Store.Groups.Where(g => g.TenantId == e.TenantId).Select(g => new GroupOutputDto { Name = g.Name }).ToList()
                        : Store.Groups.Where(g => e.GroupIds.Contains(g.Id)).Select(g => new GroupOutputDto { Name = g.Name }).ToList()
                }).ToList();
            return Task.FromResult(new GetEventsForListOutputDto
            {
                SelectedMonthAndYear = month.ToString("MMMM yyyy", CultureInfo.InvariantCulture),
                EventList = events
            });
        }

        /// <summary>The user's own feed address; renewing it makes the old one stop working.</summary>
        public Task<string> GetICalUrl(bool refreshToken)
        {
            CheckPermission("Pages.Calendar");
            var user = CurrentUser;
            if (user.CalendarToken == null || refreshToken)
            {
                user.CalendarToken = Guid.NewGuid().ToString("N");
            }

            return Task.FromResult(Session.BaseUrl + "calendar/" + user.CalendarToken + ".ics");
        }
    }
}
