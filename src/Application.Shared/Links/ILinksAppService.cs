/*
 * Contract for links: list them, check whether the user may create or edit, load one by id for
 * editing, save, and delete by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Links
{
    public interface ILinksAppService : IApplicationService
    {
        Task<List<LinkOutputDto>> GetLinks();

        Task<bool> CanCreateOrUpdateLink();

        Task<CreateOrUpdateLinkDto> GetLinkForEdit(long id);

        Task CreateOrUpdateLink(CreateOrUpdateLinkDto input);

        Task DeleteLink(EntityDto<long> input);
    }
}
