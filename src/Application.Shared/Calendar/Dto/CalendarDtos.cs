/*
 * Contracts for the calendar. They cover group choices for the metadata, one month's event list,
 * the settings for the event edit form, the groups selectable for an event, and the event edit
 * model. GroupId and ShowOnlyOwnGroups appear on both the metadata input and the list input, so
 * the same filter can drive both calls.
 */
using System;
using System.Collections.Generic;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Calendar.Dto
{
    public class CalendarMetadataInputDto
    {
        public long? GroupId { get; set; }

        public bool ShowOnlyOwnGroups { get; set; }
    }

    public class CalendarMetadataDto
    {
        public List<ComboboxItemDto> Groups { get; set; }
    }

    public class GetEventsForListInputDto
    {
        public DateTime SelectedMonth { get; set; }

        public long? GroupId { get; set; }

        public bool ShowOnlyOwnGroups { get; set; }
    }

    public class GetEventsForListOutputDto
    {
        public string SelectedMonthAndYear { get; set; }

        public List<EventForListDto> EventList { get; set; }
    }

    public class EventForListDto : EntityDto<long>
    {
        public string Title { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public List<GroupOutputDto> Groups { get; set; }
    }

    public class GroupOutputDto
    {
        public string Name { get; set; }
    }

    public class EventCreateOrEditMetadataDto
    {
        /// <summary>
        /// These three flags tell the edit form about website and narrowcasting options;
        /// CreateOrUpdateEventDto carries the matching ShowOnWebsite and ShowOnNarrowcasting
        /// choices.
        /// </summary>
        public bool TenantHasIntegratedWebsite { get; set; }

        public bool CalendarWebsiteIntegrationIsEnabled { get; set; }

        public bool NarrowCastingFeatureIsEnabled { get; set; }
    }

    public class CalendarGroupMetaDataDto
    {
        public List<CalendarGroupDto> Groups { get; set; }

        /// <summary>
        /// Groups of the event that the user may not change.
        /// </summary>
        public List<CalendarGroupDto> NonEditableGroups { get; set; }
    }

    public class CalendarGroupDto : EntityDto<long>
    {
        public string Name { get; set; }

        /// <summary>
        /// Marks whether the group is chosen for the event.
        /// </summary>
        public bool Selected { get; set; }
    }

    public class CreateOrUpdateEventDto
    {
        /// <summary>
        /// Nullable, so an event can be sent with no id.
        /// </summary>
        public long? Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool AllDayEvent { get; set; }

        public bool ForAllGroups { get; set; }

        public List<long> GroupIds { get; set; }

        public bool ShowOnWebsite { get; set; }

        public bool ShowOnNarrowcasting { get; set; }
    }
}
