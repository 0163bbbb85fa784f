/*
 * Maps ICalendarEventViewAppService onto api/services/app/CalendarEventView/{method}. List
 * metadata and events are GETs with their filter fields in the query string.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.Calendar;
using Ralvavik.Belnetix.Calendar.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyCalendarEventViewAppService : ProxyAppServiceBase, ICalendarEventViewAppService
    {
        public Task<CalendarMetadataDto> GetMetadataForEventList(CalendarMetadataInputDto input) => GetAsync<CalendarMetadataDto>("GetMetadataForEventList", input);

        public Task<GetEventsForListOutputDto> GetEventsForList(GetEventsForListInputDto input) => GetAsync<GetEventsForListOutputDto>("GetEventsForList", input);

        /// <summary>
        /// A POST with the flag wrapped as the JSON object {"refreshToken": …}; the result is the
        /// URL string itself.
        /// </summary>
        public Task<string> GetICalUrl(bool refreshToken) => PostAsync<string>("GetICalUrl", new { refreshToken });
    }
}
