// Stand-in for the backend: what a group holds besides its members (code, type, assessment,
// extra relations) and the rules for joining one (requests to join are the timeline's
// Store.GroupRequests).
using System;
using System.Collections.Generic;
using System.Linq;
using Abp.UI;
using Ralvavik.Belnetix.Onboarding.Dto;

namespace StandIn.Server
{
    public partial class Group
    {
        /// <summary>Carers join the group with this code; it starts with "G".</summary>
        public string Code { get; set; }

        /// <summary>1 for a class, 0 for a regular group.</summary>
        public int GroupType { get; set; }

        /// <summary>The first calendar year of the group's school year; -1 for none.</summary>
        public int SchoolyearId { get; set; } = -1;

        /// <summary>False while a created group waits for the admin's assessment.</summary>
        public bool IsActive { get; set; } = true;

        /// <summary>Relations a member holds besides the one in Members.</summary>
        public Dictionary<long, List<string>> ExtraRoles { get; set; } = new Dictionary<long, List<string>>();

        /// <summary>The key of the group in the old system it was imported from.</summary>
        public string ImportSourceKey { get; set; }

        /// <summary>Strongest first: Members keeps the first, ExtraRoles the rest.</summary>
        public static readonly string[] RoleOrder = { "Teacher", "GroupAdmin", "Carer", "Pupil" };

        public List<string> RolesOf(long userId)
        {
            var roles = new List<string>();
            if (Members.TryGetValue(userId, out var role))
            {
                roles.Add(role);
            }

            if (ExtraRoles.TryGetValue(userId, out var extra))
            {
                roles.AddRange(extra);
            }

            return roles;
        }

        public bool Has(long userId, string role)
        {
            return RolesOf(userId).Contains(role);
        }

        /// <summary>No roles takes the user out of the group.</summary>
        public void SetRoles(long userId, IEnumerable<string> roles)
        {
            var ordered = RoleOrder.Where(roles.Contains).ToList();
            Members.Remove(userId);
            ExtraRoles.Remove(userId);
            if (ordered.Count > 0)
            {
                Members[userId] = ordered[0];
            }

            if (ordered.Count > 1)
            {
                ExtraRoles[userId] = ordered.Skip(1).ToList();
            }
        }

        /// <summary>Teachers and group admins of the group, and the school's admins.</summary>
        public bool IsManagedBy(User user)
        {
            return user.TenantId == TenantId && (user.IsAdmin || Has(user.Id, "Teacher") || Has(user.Id, "GroupAdmin"));
        }

        public static Group Managed(Store store, User user, long groupId)
        {
            var group = store.Groups.FirstOrDefault(g => g.Id == groupId && g.TenantId == user.TenantId);
            if (group == null || !group.IsManagedBy(user))
            {
                throw new UserFriendlyException("You are not a teacher or group admin of this group.");
            }

            return group;
        }

        public static string NewCode(Store store)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var random = new Random();
            string code;
            do
            {
                code = "G" + new string(Enumerable.Range(0, 6).Select(_ => letters[random.Next(letters.Length)]).ToArray());
            }
            while (store.Groups.Any(g => g.Code == code));
            return code;
        }
    }

    public partial class Store
    {
        /// <summary>Users who joined the group with its code and wait for a teacher to accept them.</summary>
        public List<long> Applicants(Group group)
        {
            return GroupRequests.Where(r => r.GroupId == group.Id && r.Status == "Pending").Select(r => r.UserId).Distinct().ToList();
        }

        /// <summary>Sets the status of the user's request to join the group, adding one if there is none.</summary>
        public void SetRequest(Group group, User user, string status)
        {
            var request = GroupRequests.FirstOrDefault(r => r.GroupId == group.Id && r.UserId == user.Id);
            if (request == null)
            {
                GroupRequests.Add(request = new GroupRequest { GroupId = group.Id, UserId = user.Id });
            }

            request.Status = status;
        }
    }

    public partial class User
    {
        /// <summary>A pupil's code with which a carer links to them; it starts with "K".</summary>
        public string CarerCode { get; set; }

        /// <summary>The key of the user in the old system they were imported from.</summary>
        public string ImportSourceKey { get; set; }
    }

    public static class GroupJoining
    {
        /// <summary>The group (code "G...") or pupil (code "K...") a code stands for, at any school or at one.</summary>
        public static (Group Group, User Pupil) Find(Store store, string code, int? tenantId)
        {
            code = (code ?? "").Trim();
            bool Same(string other) => string.Equals(other, code, StringComparison.OrdinalIgnoreCase);
            if (code.StartsWith("G", StringComparison.OrdinalIgnoreCase))
            {
                return (store.Groups.FirstOrDefault(g => g.IsActive && Same(g.Code) && (tenantId == null || g.TenantId == tenantId)), null);
            }

            if (code.StartsWith("K", StringComparison.OrdinalIgnoreCase))
            {
                return (null, store.Users.FirstOrDefault(u => u.Roles.Contains("Pupil") && Same(u.CarerCode) && (tenantId == null || u.TenantId == tenantId)));
            }

            return (null, null);
        }

        /// <summary>
        /// The school's direct-access setting: with the school domain only addresses of that
        /// domain (or any, when none is set) join directly; otherwise a teacher assesses.
        /// </summary>
        public static bool NeedsAssessment(Store store, int tenantId, string emailAddress)
        {
            var setting = (OnboardingDirectAccessEnum)int.Parse(store.Setting(tenantId, CustomerSettingsAppService.DirectAccessSetting) ?? "0");
            var domain = store.Setting(tenantId, CustomerSettingsAppService.SchoolDomainSetting)?.Trim().TrimStart('@');
            return setting != OnboardingDirectAccessEnum.WithSchoolDomain
                || (!string.IsNullOrEmpty(domain) && !(emailAddress ?? "").EndsWith("@" + domain, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Joins with the group code; returns true when the user now waits for a teacher.</summary>
        public static bool JoinGroup(Store store, User user, Group group)
        {
            if (group.RolesOf(user.Id).Any() || store.Applicants(group).Contains(user.Id))
            {
                throw new UserFriendlyException("You are already a member of " + group.Name + ".");
            }

            if (NeedsAssessment(store, group.TenantId, user.EmailAddress))
            {
                store.SetRequest(group, user, "Pending");
                if (!store.Groups.Any(g => g.Members.ContainsKey(user.Id)))
                {
                    user.RegistrationStatus = "Pending";
                }

                return true;
            }

            group.Members[user.Id] = "Carer";
            Accept(user);
            return false;
        }

        /// <summary>Links the carer to the pupil and makes them a carer in the pupil's groups.</summary>
        public static void LinkChild(Store store, User carer, User pupil)
        {
            if (store.ChildLinks.Any(l => l.CarerId == carer.Id && l.PupilId == pupil.Id))
            {
                throw new UserFriendlyException(pupil.Name + " is already linked to you.");
            }

            store.ChildLinks.Add(new ChildLink { CarerId = carer.Id, PupilId = pupil.Id });
            foreach (var group in store.Groups.Where(g => g.Has(pupil.Id, "Pupil") && !g.RolesOf(carer.Id).Any()))
            {
                group.Members[carer.Id] = "Carer";
                if (store.Applicants(group).Contains(carer.Id))
                {
                    store.SetRequest(group, carer, "Approved");
                }
            }

            Accept(carer);
        }

        /// <summary>A self-registered user is accepted once they are in a group.</summary>
        public static void Accept(User user)
        {
            if (user.RegistrationStatus != null)
            {
                user.RegistrationStatus = "Accepted";
                user.RegistrationDeclinedGroupName = null;
            }
        }
    }
}
