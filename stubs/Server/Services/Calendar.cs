// Stand-in for the backend: the calendar's events (times in UTC) and each user's iCalendar feed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<CalendarEvent> CalendarEvents { get; set; } = new List<CalendarEvent>();
    }

    public partial class User
    {
        /// <summary>The secret in the user's calendar feed address; none until asked for.</summary>
        public string CalendarToken { get; set; }
    }

    public class CalendarEvent
    {
        public long Id { get; set; }

        public int? TenantId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool AllDayEvent { get; set; }

        public bool ForAllGroups { get; set; }

        public List<long> GroupIds { get; set; } = new List<long>();

        public bool ShowOnWebsite { get; set; }

        public bool ShowOnNarrowcasting { get; set; }

        /// <summary>The user's groups (an admin's: all of the school's).</summary>
        public static List<Group> GroupsOf(Store store, User user)
        {
            return store.Groups.Where(g => g.TenantId == user.TenantId && (user.IsAdmin || g.Members.ContainsKey(user.Id))).ToList();
        }

        /// <summary>The events of the user's groups and those for all groups of the school.</summary>
        public static IEnumerable<CalendarEvent> VisibleTo(Store store, User user)
        {
            var groupIds = GroupsOf(store, user).Select(g => g.Id).ToList();
            return store.CalendarEvents.Where(e => e.TenantId == user.TenantId && (e.ForAllGroups || e.GroupIds.Any(groupIds.Contains)));
        }
    }

    public static class CalendarFeed
    {
        /// <summary>Answers calendar/{token}.ics with the token owner's events as iCalendar text.</summary>
        public static async Task Serve(HttpContext context, Store store)
        {
            var token = (string)context.Request.RouteValues["token"];
            var text = new StringBuilder("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//StandIn//Calendar//EN\r\n");
            await store.Lock.WaitAsync();
            try
            {
                var user = store.Users.FirstOrDefault(u => u.CalendarToken != null && u.CalendarToken == token);
                if (user == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }

                foreach (var e in CalendarEvent.VisibleTo(store, user).OrderBy(e => e.StartDate))
                {
                    text.Append("BEGIN:VEVENT\r\nUID:" + e.Id + "@" + context.Request.Host + "\r\nDTSTAMP:" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\n");
                    text.Append(e.AllDayEvent
                        ? "DTSTART;VALUE=DATE:" + e.StartDate.ToLocalTime().ToString("yyyyMMdd") + "\r\nDTEND;VALUE=DATE:" + e.EndDate.ToLocalTime().Date.AddDays(1).ToString("yyyyMMdd") + "\r\n"
                        : "DTSTART:" + e.StartDate.ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\nDTEND:" + e.EndDate.ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\n");
                    text.Append("SUMMARY:" + Escape(e.Title) + "\r\n");
                    text.Append(string.IsNullOrEmpty(e.Description) ? "" : "DESCRIPTION:" + Escape(e.Description) + "\r\n");
                    text.Append("END:VEVENT\r\n");
                }
            }
            finally
            {
                store.Lock.Release();
            }

            context.Response.ContentType = "text/calendar; charset=utf-8";
            await context.Response.WriteAsync(text.Append("END:VCALENDAR\r\n").ToString());
        }

        private static string Escape(string text)
        {
            return (text ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
