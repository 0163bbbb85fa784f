/*
 * Contract for the carer-code flow: validate a carer or group code before registering, then either
 * register and link a new carer or link with only the code.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.CarerLink.Dto;

namespace Ralvavik.Belnetix.CarerLink
{
    public interface ICarerLinkAppService : IApplicationService
    {
        Task<ValidateCarerCodeOutputDto> ValidateCarerOrGroupCodeBeforeRegister(ValidateCarerCodeInputDto input);

        Task<RegisterAndLinkCarerOutputDto> RegisterAndLinkCarerToChildOrGroup(RegisterAndLinkCarerDto input);

        Task<LinkCarerOutputDto> LinkCarerToChildOrGroup(LinkCarerDto input);
    }
}
