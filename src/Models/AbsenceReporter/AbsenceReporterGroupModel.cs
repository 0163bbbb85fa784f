using Abp.AutoMapper;
using MvvmHelpers;
using Ralvavik.Belnetix.AbsenceReporter.Dto;

namespace Ralvavik.Belnetix.Models.AbsenceReporter
{
    [AutoMapFrom(typeof(AbsenceReporterGroupDto))]
    public class AbsenceReporterGroupModel : AbsenceReporterGroupDto
    {
        /// <summary>
        /// The group's students as selectable models; filled by the page from Students.
        /// </summary>
        public ObservableRangeCollection<AbsenceReporterChildModel> Children { get; set; } = new ObservableRangeCollection<AbsenceReporterChildModel>();
    }
}
