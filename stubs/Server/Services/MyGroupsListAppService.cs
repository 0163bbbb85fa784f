// Stand-in for the backend: the user's groups, the group badge and creating or editing a group.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.MyGroups;
using Ralvavik.Belnetix.MyGroups.Dto;
using Ralvavik.Belnetix.Onboarding.Dto;

namespace StandIn.Server
{
    public class MyGroupsListAppService : AppServiceBase, IMyGroupsListAppService
    {
        /// <summary>The user's groups (an admin sees every group of the school), including those waiting for assessment.</summary>
        public Task<GetMyGroupsMetadataOutputDto> GetMetadata()
        {
            var user = CurrentUser;
            var groups = Store.Groups
                .Where(g => g.TenantId == user.TenantId && (user.IsAdmin || g.RolesOf(user.Id).Any() || Store.Applicants(g).Contains(user.Id)))
                .OrderBy(g => g.Name)
                .Select(g =>
                {
                    var applicants = Store.Applicants(g);
                    return new TeacherGroupsListDto
                    {
                        Id = g.Id,
                        Name = g.Name,
                        GroupType = (GroupType)g.GroupType,
                        UserRoleName = g.RolesOf(user.Id).FirstOrDefault() ?? (applicants.Contains(user.Id) ? "Carer" : "Admin"),
                        IsTeacherOrGroupAdmin = g.IsManagedBy(user),
                        IsActive = !applicants.Contains(user.Id),
                        GroupIsActive = g.IsActive,
                        ApplicantsCount = applicants.Count
                    };
                })
                .ToList();
            return Task.FromResult(new GetMyGroupsMetadataOutputDto
            {
                Groups = groups,
                AllowCreateGroup = CreateSetting() != OnboardingCreateGroupEnum.AdminGroupsOnly,
                IsAdmin = user.IsAdmin,
                IsStaff = user.IsStaff
            });
        }

        /// <summary>Applicants in the groups the user leads and, for an admin, created groups to assess.</summary>
        public Task<MyGroupBadgeCountDto> GetGroupBadgeCount()
        {
            var user = CurrentUser;
            var led = Store.Groups.Where(g => g.TenantId == user.TenantId && g.IsManagedBy(user)).ToList();
            var toAssess = user.IsAdmin ? Store.Groups.Count(g => g.TenantId == user.TenantId && !g.IsActive) : 0;
            return Task.FromResult(new MyGroupBadgeCountDto
            {
                IsGroupAdminOrTeacher = user.IsAdmin || led.Any(),
                BadgeCount = led.Where(g => g.IsActive).Sum(g => Store.Applicants(g).Count) + toAssess
            });
        }

        public Task<GetCreateGroupMetadataOutputDto> GetCreateGroupMetadata(EntityDto<long?> input)
        {
            var group = input?.Id == null ? null : Group.Managed(Store, CurrentUser, input.Id.Value);
            var now = DateTime.UtcNow;
            var current = now.Month >= 8 ? now.Year : now.Year - 1;
            var years = new List<int> { current, current + 1 };
            if (group != null && group.SchoolyearId > 0 && !years.Contains(group.SchoolyearId))
            {
                years.Insert(0, group.SchoolyearId);
            }

            var schoolyears = years.Select(y => new ComboboxItemDto(y.ToString(), y + "-" + (y + 1)) { IsSelected = group?.SchoolyearId == y }).ToList();
            schoolyears.Add(new ComboboxItemDto("-1", "No school year") { IsSelected = group?.SchoolyearId == -1 });
            return Task.FromResult(new GetCreateGroupMetadataOutputDto
            {
                GroupName = group?.Name,
                GroupTypes = new List<ComboboxItemDto>
                {
                    new ComboboxItemDto("0", "Regular") { IsSelected = group?.GroupType == 0 },
                    new ComboboxItemDto("1", "Class") { IsSelected = group?.GroupType == 1 }
                },
                Schoolyears = schoolyears
            });
        }

        /// <summary>
        /// Creates a group led by the user (waiting for the admin when the school says so), or
        /// saves the one with the given id.
        /// </summary>
        public Task<CreateGroupOutputDto> CreateGroup(CreateOrUpdateGroupInput input)
        {
            var user = CurrentUser;
            if (string.IsNullOrWhiteSpace(input.Name))
            {
                throw new UserFriendlyException("The group needs a name.");
            }

            if (input.GroupType != 0 && input.GroupType != 1)
            {
                throw new UserFriendlyException("Choose a group type.");
            }

            if (input.GroupType == 1 && input.SchoolyearId == -1)
            {
                throw new UserFriendlyException("A class must have a school year.");
            }

            Group group;
            if (input.Id.HasValue)
            {
                group = Group.Managed(Store, user, input.Id.Value);
            }
            else
            {
                var setting = CreateSetting();
                if (!user.IsAdmin && (!user.IsStaff || setting == OnboardingCreateGroupEnum.AdminGroupsOnly))
                {
                    throw new UserFriendlyException("You are not allowed to create groups at this school.");
                }

                group = new Group
                {
                    Id = Store.NextId(),
                    TenantId = user.TenantId.Value,
                    Code = Group.NewCode(Store),
                    IsActive = user.IsAdmin || setting != OnboardingCreateGroupEnum.OnlyWithAssessment
                };
                group.Members[user.Id] = "Teacher";
                Store.Groups.Add(group);
            }

            group.Name = input.Name.Trim();
            group.GroupType = input.GroupType;
            group.SchoolyearId = input.SchoolyearId;
            return Task.FromResult(new CreateGroupOutputDto { Id = group.Id, IsActive = group.IsActive });
        }

        private OnboardingCreateGroupEnum CreateSetting()
        {
            return (OnboardingCreateGroupEnum)int.Parse(Store.Setting(CurrentUser.TenantId, CustomerSettingsAppService.CreateGroupSetting) ?? "0");
        }
    }
}
