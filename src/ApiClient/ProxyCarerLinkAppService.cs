/*
 * Maps ICarerLinkAppService onto api/services/app/CarerLink/{method}. A code is validated with a
 * GET whose input fields become query parameters. Registering and linking are JSON POSTs that
 * return the server's outcome DTO.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.CarerLink;
using Ralvavik.Belnetix.CarerLink.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyCarerLinkAppService : ProxyAppServiceBase, ICarerLinkAppService
    {
        public Task<ValidateCarerCodeOutputDto> ValidateCarerOrGroupCodeBeforeRegister(ValidateCarerCodeInputDto input) => GetAsync<ValidateCarerCodeOutputDto>("ValidateCarerOrGroupCodeBeforeRegister", input);

        public Task<RegisterAndLinkCarerOutputDto> RegisterAndLinkCarerToChildOrGroup(RegisterAndLinkCarerDto input) => PostAsync<RegisterAndLinkCarerOutputDto>("RegisterAndLinkCarerToChildOrGroup", input);

        public Task<LinkCarerOutputDto> LinkCarerToChildOrGroup(LinkCarerDto input) => PostAsync<LinkCarerOutputDto>("LinkCarerToChildOrGroup", input);
    }
}
