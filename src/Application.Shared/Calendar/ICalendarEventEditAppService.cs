/*
 * Contract for editing calendar events. It loads the form settings and the selectable groups,
 * reads an event into CreateOrUpdateEventDto, saves that same type back, and deletes by id.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Calendar.Dto;

namespace Ralvavik.Belnetix.Calendar
{
    public interface ICalendarEventEditAppService : IApplicationService
    {
        Task<EventCreateOrEditMetadataDto> GetEventCreateOrEditMetadata();

        /// <summary>
        /// Id 0 gives the groups for a new event.
        /// </summary>
        Task<CalendarGroupMetaDataDto> GetGroupsForEvent(EntityDto<long> input);

        /// <summary>
        /// Returns the type that CreateOrUpdateEvent takes, so an edited result can be sent back as
        /// is.
        /// </summary>
        Task<CreateOrUpdateEventDto> GetEventForEdit(EntityDto<long> input);

        Task CreateOrUpdateEvent(CreateOrUpdateEventDto input);

        Task DeleteEvent(EntityDto<long> input);
    }
}
