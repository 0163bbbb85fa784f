// Stand-in for the backend: absences carers report for their children and teachers for their pupils.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Ralvavik.Belnetix.AbsenceReporter;
using Ralvavik.Belnetix.AbsenceReporter.Dto;
using Ralvavik.Belnetix.Dto;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<Absence> Absences { get; set; } = new List<Absence>();
    }

    public class Absence
    {
        public long Id { get; set; }

        public int? TenantId { get; set; }

        public long PupilId { get; set; }

        public long ReporterId { get; set; }

        public string Description { get; set; }

        public DateTime AbsenceStartDate { get; set; }

        public DateTime CreationTime { get; set; }
    }

    public class AbsenceReporterAppService : AppServiceBase, IAbsenceReporterAppService
    {
        public Task<CheckRoleOutputDto> CheckRole()
        {
            CheckPermission("Pages.AbsenceReporter");
            return Task.FromResult(Store.CheckRole(CurrentUser));
        }

        public Task<bool> GetCheckCarerHasActiveChildren()
        {
            return Task.FromResult(Children().Any());
        }

        public Task<List<AbsenceReporterChildDto>> GetChildren()
        {
            CheckPermission("Pages.AbsenceReporter");
            return Task.FromResult(Children().Select(ToChild).ToList());
        }

        public Task<List<AbsenceReporterGroupDto>> GetGroups()
        {
            CheckPermission("Pages.AbsenceReporter");
            return Task.FromResult(TeacherGroups().Select(g => new AbsenceReporterGroupDto
            {
                Name = g.Name,
                Students = Pupils(g).Select(ToChild).ToList()
            }).ToList());
        }

        public Task<PagedResultDto<AbsenceReporterAbsenceDto>> GetAbsences(GetAbsenceInputDto input)
        {
            CheckPermission("Pages.AbsenceReporter");
            var pupils = input.IsRequestFromCarer
                ? Children()
                : TeacherGroups().Where(g => input.GroupId == null || g.Id == input.GroupId).SelectMany(Pupils).Distinct();
            var search = input.SearchStudentText?.Trim() ?? "";
            var pupilIds = pupils.Where(p => p.FullName.Contains(search, StringComparison.OrdinalIgnoreCase)).Select(p => p.Id).ToList();
            var absences = Store.Absences.Where(a => a.TenantId == CurrentUser.TenantId && pupilIds.Contains(a.PupilId))
                .OrderByDescending(a => a.AbsenceStartDate).ThenByDescending(a => a.Id).ToList();
            var items = absences.Skip(input.SkipCount).Take(input.MaxResultCount).Select(a => new AbsenceReporterAbsenceDto
            {
                Id = a.Id,
                StudentFullName = Store.Users.First(u => u.Id == a.PupilId).FullName,
                Description = a.Description,
                AbsenceStartDate = a.AbsenceStartDate
            }).ToList();
            return Task.FromResult(new PagedResultDto<AbsenceReporterAbsenceDto>(absences.Count, items));
        }

        public Task CreateAbsenceReport(CreateAbsenceDto input)
        {
            CheckPermission("Pages.AbsenceReporter");
            if (input.StudentIds == null || input.StudentIds.Count == 0)
            {
                throw new UserFriendlyException("Choose who is absent.");
            }

            var allowed = ReportablePupilIds();
            if (input.StudentIds.Any(id => !allowed.Contains(id)))
            {
                throw new UserFriendlyException("You cannot report an absence for this pupil.");
            }

            foreach (var pupilId in input.StudentIds.Distinct())
            {
                Store.Absences.Add(new Absence
                {
                    Id = Store.NextId(),
                    TenantId = CurrentUser.TenantId,
                    PupilId = pupilId,
                    ReporterId = CurrentUser.Id,
                    Description = input.Description,
                    AbsenceStartDate = input.AbsenceStartDate.ToUniversalTime(),
                    CreationTime = DateTime.UtcNow
                });
            }

            return Task.CompletedTask;
        }

        /// <summary>Whoever could have reported it may delete it: its reporter, the child's carer or the pupil's teacher.</summary>
        public Task DeleteAbsenceReport(EntityDto<long> input)
        {
            CheckPermission("Pages.AbsenceReporter");
            var absence = Store.Absences.FirstOrDefault(a => a.Id == input.Id && a.TenantId == CurrentUser.TenantId);
            if (absence == null || (absence.ReporterId != CurrentUser.Id && !ReportablePupilIds().Contains(absence.PupilId)))
            {
                throw new UserFriendlyException("This absence report does not exist or was removed.");
            }

            Store.Absences.Remove(absence);
            return Task.CompletedTask;
        }

        /// <summary>The current carer's children that are in a group of the school.</summary>
        private List<User> Children()
        {
            var user = CurrentUser;
            return Store.ChildLinks.Where(l => l.CarerId == user.Id)
                .Select(l => Store.Users.FirstOrDefault(u => u.Id == l.PupilId && u.TenantId == user.TenantId))
                .Where(p => p != null && Store.Groups.Any(g => g.Members.TryGetValue(p.Id, out var role) && role == "Pupil"))
                .ToList();
        }

        private List<Group> TeacherGroups()
        {
            var user = CurrentUser;
            return Store.Groups.Where(g => g.TenantId == user.TenantId && g.Members.TryGetValue(user.Id, out var role) && role == "Teacher").ToList();
        }

        private IEnumerable<User> Pupils(Group group)
        {
            return group.Members.Where(m => m.Value == "Pupil").Select(m => Store.Users.First(u => u.Id == m.Key)).OrderBy(u => u.FullName);
        }

        private HashSet<long> ReportablePupilIds()
        {
            return Children().Concat(TeacherGroups().SelectMany(Pupils)).Select(p => p.Id).ToHashSet();
        }

        private static AbsenceReporterChildDto ToChild(User pupil)
        {
            return new AbsenceReporterChildDto { Id = pupil.Id, Name = pupil.FullName };
        }
    }
}
