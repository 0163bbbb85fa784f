// Stand-in for the backend: one group as its teachers and group admins manage it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;

namespace StandIn.Server
{
    public class MyGroupsDetailAppService : AppServiceBase, IMyGroupsDetailAppService
    {
        /// <summary>Group relations as the app numbers them and as the store names them.</summary>
        private static readonly Dictionary<UserToGroupRelation, string> RoleNames = new Dictionary<UserToGroupRelation, string>
        {
            { UserToGroupRelation.Member, "Carer" },
            { UserToGroupRelation.Student, "Pupil" },
            { UserToGroupRelation.Teacher, "Teacher" },
            { UserToGroupRelation.GroupAdmin, "GroupAdmin" }
        };

        public Task<GetGroupForMyGroupsOutputDto> GetGroupForMyGroups(long groupId)
        {
            var group = Group.Managed(Store, CurrentUser, groupId);
            List<GroupUserDto> With(string role) => Users(group.Members.Keys.Where(id => group.Has(id, role)))
                .Select(u => new GroupUserDto { Id = u.Id, FullName = u.FullName, IsApproved = true }).ToList();
            var pupils = Users(group.Members.Keys.Where(id => group.Has(id, "Pupil")))
                .Select(p => new TeacherGroupsStudentsOutputDto
                {
                    Id = p.Id,
                    FullName = p.FullName,
                    CarerNames = Users(Store.ChildLinks.Where(l => l.PupilId == p.Id).Select(l => l.CarerId)).Select(c => c.FullName).ToList()
                })
                .ToList();
            return Task.FromResult(new GetGroupForMyGroupsOutputDto
            {
                CurrentGroupName = group.Name,
                GroupCode = group.Code,
                IsClassGroup = group.GroupType == 1,
                StudentData = pupils,
                StudentCount = pupils.Count.ToString(),
                MemberData = With("Carer"),
                GroupAdminData = With("GroupAdmin"),
                TeacherData = With("Teacher"),
                MembersToApprove = Users(Store.Applicants(group)).Select(u => new GroupUserDto { Id = u.Id, FullName = u.FullName }).ToList()
            });
        }

        /// <summary>
        /// An accepted applicant becomes a carer of the group; one declined everywhere is told
        /// which group declined them.
        /// </summary>
        public Task AssessInactiveUser(List<MyGroupApproveDto> input)
        {
            foreach (var item in input)
            {
                var group = Group.Managed(Store, CurrentUser, item.GroupId);
                var user = Store.Users.FirstOrDefault(u => u.Id == item.UserId);
                if (user == null || !Store.Applicants(group).Contains(user.Id))
                {
                    throw new UserFriendlyException("This user is not waiting to join " + group.Name + ".");
                }

                Store.SetRequest(group, user, item.IsApproved ? "Approved" : "Declined");
                if (item.IsApproved)
                {
                    group.Members[user.Id] = "Carer";
                    GroupJoining.Accept(user);
                }
                else if (user.RegistrationStatus == "Pending" && !Store.Groups.Any(g => g.Members.ContainsKey(user.Id) || Store.Applicants(g).Contains(user.Id)))
                {
                    user.RegistrationStatus = "Declined";
                    user.RegistrationDeclinedGroupName = group.Name;
                }
            }

            return Task.CompletedTask;
        }

        public Task<string> GetNewGroupCode(long groupId)
        {
            var group = Group.Managed(Store, CurrentUser, groupId);
            group.Code = Group.NewCode(Store);
            return Task.FromResult(group.Code);
        }

        /// <summary>Mails the letter with the group code to the signed-in user, to print and hand out.</summary>
        public Task EmailGroupCodeLetterToUser(long groupId)
        {
            var user = CurrentUser;
            var group = Group.Managed(Store, user, groupId);
            if (string.IsNullOrWhiteSpace(user.EmailAddress))
            {
                throw new UserFriendlyException("Your account has no email address to send the letter to.");
            }

            var tenant = Store.Tenants.First(t => t.Id == group.TenantId);
            Store.SendMail(user.EmailAddress, "Group code letter for " + group.Name,
                "Dear parents and carers," + Environment.NewLine
                + "Join " + group.Name + " of " + tenant.Name + " in the app: choose Register and enter the group code " + group.Code + "." + Environment.NewLine
                + "Kind regards, " + user.FullName);
            return Task.CompletedTask;
        }

        /// <summary>The user's relations in the groups the caller leads, and the school roles they hold.</summary>
        public Task<GetUserForEditOutputDto> GetUserForEdit(long userId)
        {
            var caller = CurrentUser;
            var user = Store.Users.FirstOrDefault(u => u.Id == userId && u.TenantId == caller.TenantId)
                ?? throw new UserFriendlyException("This user does not exist.");
            return Task.FromResult(new GetUserForEditOutputDto
            {
                Groups = Store.Groups.Where(g => g.TenantId == caller.TenantId && g.IsManagedBy(caller))
                    .SelectMany(g => g.RolesOf(user.Id).Select(r => new UserForEditGroupDto
                    {
                        GroupId = g.Id,
                        RelationId = (int)RoleNames.First(n => n.Value == r).Key
                    }))
                    .ToList(),
                Roles = Store.Roles.Keys.Union(user.Roles)
                    .Select(r => new UserForEditRoleDto { IsAssigned = user.Roles.Contains(r), IsStaffRole = r == "Admin" || r == "Teacher", IsStudentRole = r == "Pupil" })
                    .ToList()
            });
        }

        /// <summary>Replaces the user's relations in the group; none takes them out of it.</summary>
        public Task ChangeGroupRelationsForUser(ChangeGroupRelationsForUserDto input)
        {
            var caller = CurrentUser;
            var group = Group.Managed(Store, caller, input.GroupId);
            var user = Store.Users.FirstOrDefault(u => u.Id == input.UserId && u.TenantId == caller.TenantId);
            if (user == null || !group.RolesOf(user.Id).Any())
            {
                throw new UserFriendlyException("This user is not a member of " + group.Name + ".");
            }

            if (user.Id == caller.Id)
            {
                throw new UserFriendlyException("You cannot change your own roles.");
            }

            var relations = input.Relations ?? new List<UserToGroupRelation>();
            if (relations.Contains(UserToGroupRelation.Teacher) && !user.IsStaff)
            {
                throw new UserFriendlyException("Only staff can be a teacher of a group.");
            }

            if (relations.Contains(UserToGroupRelation.Student) && !user.Roles.Contains("Pupil"))
            {
                throw new UserFriendlyException("Only pupils can be a pupil of a group.");
            }

            group.SetRoles(user.Id, relations.Select(r => RoleNames[r]));
            return Task.CompletedTask;
        }

        private IEnumerable<User> Users(IEnumerable<long> ids)
        {
            return ids.Distinct().Select(id => Store.Users.FirstOrDefault(u => u.Id == id)).Where(u => u != null).OrderBy(u => u.Name).ThenBy(u => u.Surname);
        }
    }
}
