/*
 * Server contract for absence reporting. It offers a role check, whether the carer has active
 * children, the child or group lists to pick students from, a paged absence list filtered by
 * GetAbsenceInputDto, and creating and deleting reports.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.AbsenceReporter.Dto;
using Ralvavik.Belnetix.Dto;

namespace Ralvavik.Belnetix.AbsenceReporter
{
    public interface IAbsenceReporterAppService : IApplicationService
    {
        Task<CheckRoleOutputDto> CheckRole();

        Task<bool> GetCheckCarerHasActiveChildren();

        /// <summary>
        /// The current carer's children.
        /// </summary>
        Task<List<AbsenceReporterChildDto>> GetChildren();

        /// <summary>
        /// The current teacher's groups with their students.
        /// </summary>
        Task<List<AbsenceReporterGroupDto>> GetGroups();

        Task<PagedResultDto<AbsenceReporterAbsenceDto>> GetAbsences(GetAbsenceInputDto input);

        Task CreateAbsenceReport(CreateAbsenceDto input);

        /// <summary>
        /// Takes only the id of the report to delete, wrapped in EntityDto.
        /// </summary>
        Task DeleteAbsenceReport(EntityDto<long> input);
    }
}
