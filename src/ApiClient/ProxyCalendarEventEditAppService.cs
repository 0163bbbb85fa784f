/*
 * Maps ICalendarEventEditAppService onto api/services/app/CalendarEventEdit/{method}. The
 * EntityDto inputs of the GETs and the DELETE are sent as query parameters, and creating and
 * updating share one JSON POST.
 */
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Calendar;
using Ralvavik.Belnetix.Calendar.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyCalendarEventEditAppService : ProxyAppServiceBase, ICalendarEventEditAppService
    {
        public Task<EventCreateOrEditMetadataDto> GetEventCreateOrEditMetadata() => GetAsync<EventCreateOrEditMetadataDto>("GetEventCreateOrEditMetadata");

        public Task<CalendarGroupMetaDataDto> GetGroupsForEvent(EntityDto<long> input) => GetAsync<CalendarGroupMetaDataDto>("GetGroupsForEvent", input);

        /// <summary>
        /// Returns the same DTO type that CreateOrUpdateEvent posts back.
        /// </summary>
        public Task<CreateOrUpdateEventDto> GetEventForEdit(EntityDto<long> input) => GetAsync<CreateOrUpdateEventDto>("GetEventForEdit", input);

        public Task CreateOrUpdateEvent(CreateOrUpdateEventDto input) => PostAsync("CreateOrUpdateEvent", input);

        public Task DeleteEvent(EntityDto<long> input) => DeleteAsync("DeleteEvent", input);
    }
}
