/*
 * A model type that AutoMapper can fill from AbsenceReporterAbsenceDto, adding nothing to it.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.AbsenceReporter.Dto;

namespace Ralvavik.Belnetix.Models.AbsenceReporter
{
    [AutoMapFrom(typeof(AbsenceReporterAbsenceDto))]
    public class AbsenceReporterAbsenceModel : AbsenceReporterAbsenceDto
    {
    }
}
