/*
 * Maps IAbsenceReporterAppService onto api/services/app/AbsenceReporter/{method}. Reads are GETs
 * with their input in the query string, creation is a JSON POST, and deletion is a DELETE whose id
 * travels in the query string. Methods that return only Task discard the server's result, so only
 * failures surface, as exceptions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.AbsenceReporter;
using Ralvavik.Belnetix.AbsenceReporter.Dto;
using Ralvavik.Belnetix.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyAbsenceReporterAppService : ProxyAppServiceBase, IAbsenceReporterAppService
    {
        public Task<CheckRoleOutputDto> CheckRole() => GetAsync<CheckRoleOutputDto>("CheckRole");

        public Task<bool> GetCheckCarerHasActiveChildren() => GetAsync<bool>("GetCheckCarerHasActiveChildren");

        public Task<List<AbsenceReporterChildDto>> GetChildren() => GetAsync<List<AbsenceReporterChildDto>>("GetChildren");

        public Task<List<AbsenceReporterGroupDto>> GetGroups() => GetAsync<List<AbsenceReporterGroupDto>>("GetGroups");

        /// <summary>
        /// The paging and filter fields of the input become query parameters; null ones are
        /// dropped.
        /// </summary>
        public Task<PagedResultDto<AbsenceReporterAbsenceDto>> GetAbsences(GetAbsenceInputDto input) => GetAsync<PagedResultDto<AbsenceReporterAbsenceDto>>("GetAbsences", input);

        public Task CreateAbsenceReport(CreateAbsenceDto input) => PostAsync("CreateAbsenceReport", input);

        public Task DeleteAbsenceReport(EntityDto<long> input) => DeleteAsync("DeleteAbsenceReport", input);
    }
}
