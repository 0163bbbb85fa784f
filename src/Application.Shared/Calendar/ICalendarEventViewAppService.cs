using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.Calendar.Dto;

namespace Ralvavik.Belnetix.Calendar
{
    public interface ICalendarEventViewAppService : IApplicationService
    {
        Task<CalendarMetadataDto> GetMetadataForEventList(CalendarMetadataInputDto input);

        Task<GetEventsForListOutputDto> GetEventsForList(GetEventsForListInputDto input);

        /// <summary>
        /// Returns the user's calendar subscription address; a new one when refreshToken is true.
        /// </summary>
        Task<string> GetICalUrl(bool refreshToken);
    }
}
