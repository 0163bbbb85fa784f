// Stand-in for the backend: staff plan, change and delete events for the groups they teach.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Ralvavik.Belnetix.Calendar;
using Ralvavik.Belnetix.Calendar.Dto;

namespace StandIn.Server
{
    /// <summary>
    /// A teacher plans for the groups they teach, an admin for any group or for all groups. Groups
    /// of an event that the user does not teach stay as they are.
    /// </summary>
    public class CalendarEventEditAppService : AppServiceBase, ICalendarEventEditAppService
    {
        public Task<EventCreateOrEditMetadataDto> GetEventCreateOrEditMetadata()
        {
            var tenantId = CurrentUser.TenantId;
            return Task.FromResult(new EventCreateOrEditMetadataDto
            {
                TenantHasIntegratedWebsite = Store.Setting(tenantId, "App.TenantManagement.HasIntegratedWebsite") == "true",
                CalendarWebsiteIntegrationIsEnabled = Store.Setting(tenantId, "App.TenantManagement.CalendarWebsiteIntegration") == "true",
                NarrowCastingFeatureIsEnabled = Store.Features.TryGetValue("App.NarrowCastingFeature", out var on) && on == "true"
            });
        }

        /// <summary>The groups the user may choose, and the event's groups they may not change.</summary>
        public Task<CalendarGroupMetaDataDto> GetGroupsForEvent(EntityDto<long> input)
        {
            var e = input.Id == 0 ? null : Find(input.Id);
            var editable = EditableGroups();
            return Task.FromResult(new CalendarGroupMetaDataDto
            {
                Groups = editable.Select(g => new CalendarGroupDto { Id = g.Id, Name = g.Name, Selected = e != null && e.GroupIds.Contains(g.Id) }).ToList(),
                NonEditableGroups = e == null ? new List<CalendarGroupDto>() : Store.Groups.Where(g => e.GroupIds.Contains(g.Id) && !editable.Contains(g))
                    .Select(g => new CalendarGroupDto { Id = g.Id, Name = g.Name, Selected = true }).ToList()
            });
        }

        public Task<CreateOrUpdateEventDto> GetEventForEdit(EntityDto<long> input)
        {
            var e = Find(input.Id);
            return Task.FromResult(new CreateOrUpdateEventDto
            {
                Id = e.Id,
                Title = e.Title,
                Description = e.Description,
                StartDate = e.StartDate,
                EndDate = e.EndDate,
                AllDayEvent = e.AllDayEvent,
                ForAllGroups = e.ForAllGroups,
                GroupIds = e.GroupIds.ToList(),
                ShowOnWebsite = e.ShowOnWebsite,
                ShowOnNarrowcasting = e.ShowOnNarrowcasting
            });
        }

        public Task CreateOrUpdateEvent(CreateOrUpdateEventDto input)
        {
            var editable = CheckStaff();
            var e = input.Id.HasValue && input.Id != 0 ? Find(input.Id.Value) : null;
            var start = Utc(input.StartDate);
            var end = Utc(input.EndDate);
            if (string.IsNullOrWhiteSpace(input.Title))
            {
                throw new UserFriendlyException("Please enter a title.");
            }

            if (end < start)
            {
                throw new UserFriendlyException("The event cannot end before it starts.");
            }

            var chosen = input.GroupIds ?? new List<long>();
            var forAll = input.ForAllGroups || chosen.Contains(0);
            if ((forAll || e?.ForAllGroups == true) && !CurrentUser.IsAdmin)
            {
                throw new UserFriendlyException("Only an administrator can plan events for all groups.");
            }

            var notAllowed = Store.Groups.FirstOrDefault(g => chosen.Contains(g.Id) && !editable.Contains(g));
            if (notAllowed != null || chosen.Any(id => id != 0 && Store.Groups.All(g => g.Id != id)))
            {
                throw new UserFriendlyException("You cannot plan events for " + (notAllowed?.Name ?? "this group") + ".");
            }

            var groupIds = forAll ? new List<long>() : chosen.Concat(e?.GroupIds.Where(id => editable.All(g => g.Id != id)) ?? new List<long>()).Distinct().ToList();
            if (!forAll && groupIds.Count == 0)
            {
                throw new UserFriendlyException("Please choose at least one group.");
            }

            if (e == null)
            {
                e = new CalendarEvent { Id = Store.NextId(), TenantId = CurrentUser.TenantId };
                Store.CalendarEvents.Add(e);
            }

            e.Title = input.Title.Trim();
            e.Description = input.Description;
            e.StartDate = start;
            e.EndDate = end;
            e.AllDayEvent = input.AllDayEvent;
            e.ForAllGroups = forAll;
            e.GroupIds = groupIds;
            e.ShowOnWebsite = input.ShowOnWebsite;
            e.ShowOnNarrowcasting = input.ShowOnNarrowcasting;
            return Task.CompletedTask;
        }

        /// <summary>Deletes the event, or only takes it off the user's groups when it has others too.</summary>
        public Task DeleteEvent(EntityDto<long> input)
        {
            var editable = CheckStaff();
            var e = Find(input.Id);
            if (e.ForAllGroups && !CurrentUser.IsAdmin)
            {
                throw new UserFriendlyException("Only an administrator can delete events for all groups.");
            }

            e.GroupIds = e.GroupIds.Where(id => editable.All(g => g.Id != id)).ToList();
            if (e.ForAllGroups || e.GroupIds.Count == 0)
            {
                Store.CalendarEvents.Remove(e);
            }

            return Task.CompletedTask;
        }

        private CalendarEvent Find(long id)
        {
            CheckPermission("Pages.Calendar");
            return CalendarEvent.VisibleTo(Store, CurrentUser).FirstOrDefault(e => e.Id == id) ?? throw new UserFriendlyException("This event does not exist or was removed.");
        }

        /// <summary>An admin's: every group of the school; a teacher's: the groups they teach; others none.</summary>
        private List<Group> EditableGroups()
        {
            var user = CurrentUser;
            return Store.Groups.Where(g => g.TenantId == user.TenantId
                && (user.IsAdmin || (user.IsStaff && g.Members.TryGetValue(user.Id, out var role) && (role == "Teacher" || role == "GroupAdmin")))).ToList();
        }

        private List<Group> CheckStaff()
        {
            CheckPermission("Pages.Calendar");
            if (!CurrentUser.IsStaff)
            {
                throw new UserFriendlyException("Only staff can plan events.");
            }

            return EditableGroups();
        }

        private static DateTime Utc(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }
    }
}
