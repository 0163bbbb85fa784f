/*
 * Maps ILinksAppService onto api/services/app/Links/{method}.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Links;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyLinksAppService : ProxyAppServiceBase, ILinksAppService
    {
        public Task<List<LinkOutputDto>> GetLinks() => GetAsync<List<LinkOutputDto>>("GetLinks");

        public Task<bool> CanCreateOrUpdateLink() => GetAsync<bool>("CanCreateOrUpdateLink");

        /// <summary>
        /// The id becomes the query parameter id; for example, GetLinkForEdit(7) requests
        /// GetLinkForEdit?id=7.
        /// </summary>
        public Task<CreateOrUpdateLinkDto> GetLinkForEdit(long id) => GetAsync<CreateOrUpdateLinkDto>("GetLinkForEdit", new { id });

        public Task CreateOrUpdateLink(CreateOrUpdateLinkDto input) => PostAsync("CreateOrUpdateLink", input);

        /// <summary>
        /// The EntityDto is sent as query parameters, with no body.
        /// </summary>
        public Task DeleteLink(EntityDto<long> input) => DeleteAsync("DeleteLink", input);
    }
}
