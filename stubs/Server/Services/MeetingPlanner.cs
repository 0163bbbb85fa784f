// Stand-in for the backend: the parent-teacher meeting rounds, their slots and the carers' meetings.
using System;
using System.Collections.Generic;
using System.Linq;
using Abp.UI;
using Ralvavik.Belnetix.Dto;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<MeetingRound> MeetingRounds { get; set; } = new List<MeetingRound>();

        /// <summary>Carer or teacher, by the user's role or by their place in a group.</summary>
        public CheckRoleOutputDto CheckRole(User user)
        {
            var places = Groups.Where(g => g.Members.ContainsKey(user.Id)).Select(g => g.Members[user.Id]).ToList();
            return new CheckRoleOutputDto
            {
                IsCarer = user.Roles.Contains("Carer") || places.Contains("Carer"),
                IsTeacher = user.Roles.Contains("Teacher") || places.Contains("Teacher")
            };
        }
    }

    public class MeetingRound
    {
        public long Id { get; set; }

        public int TenantId { get; set; }

        public long GroupId { get; set; }

        public long CreatorId { get; set; }

        public string Name { get; set; }

        /// <summary>A concept round is not shown to carers and cannot be opened.</summary>
        public bool IsConcept { get; set; }

        public DateTime RegistrationStartDate { get; set; }

        public DateTime RegistrationEndDate { get; set; }

        public List<MeetingSlot> Slots { get; set; } = new List<MeetingSlot>();

        public List<Meeting> Meetings { get; set; } = new List<Meeting>();

        public bool RegistrationOpen => DateTime.UtcNow >= RegistrationStartDate && DateTime.UtcNow <= RegistrationEndDate;

        public DateTime EndDate => Slots.Select(s => s.EndDate).Append(RegistrationEndDate).Max();

        /// <summary>Concept, Planned (before registration), InProgress (until the last slot) or Done.</summary>
        public string State => IsConcept ? "Concept" : DateTime.UtcNow < RegistrationStartDate ? "Planned" : DateTime.UtcNow <= EndDate ? "InProgress" : "Done";

        /// <summary>
        /// The round as a staff member may see it: an admin every round of the school, a teacher
        /// the rounds of their groups.
        /// </summary>
        public static List<MeetingRound> VisibleTo(Store store, User user)
        {
            return store.MeetingRounds.Where(r => r.TenantId == user.TenantId && (user.IsAdmin ||
                store.Groups.Any(g => g.Id == r.GroupId && g.Members.TryGetValue(user.Id, out var role) && (role == "Teacher" || role == "GroupAdmin")))).ToList();
        }

        public static MeetingRound Find(IEnumerable<MeetingRound> rounds, long id)
        {
            return rounds.FirstOrDefault(r => r.Id == id) ?? throw new UserFriendlyException("This round does not exist.");
        }
    }

    public class MeetingSlot
    {
        public long Id { get; set; }

        public long TeacherId { get; set; }

        public string Location { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool IsLocked { get; set; }

        public string Description => StartDate.ToLocalTime().ToString("dd-MM-yyyy HH:mm") + " - " + EndDate.ToLocalTime().ToString("HH:mm") + ", " + Location;
    }

    /// <summary>A carer's meeting about one child in a round; SlotId is the slot they booked.</summary>
    public class Meeting
    {
        public long Id { get; set; }

        public long CarerId { get; set; }

        public long PupilId { get; set; }

        public long? SlotId { get; set; }
    }
}
