/*
 * Declares two calls: one asks whether the current user needs a plus account, the other activates
 * one from PlusAccountActivateDto input.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.PlusAccount.Dto;

namespace Ralvavik.Belnetix.PlusAccount
{
    public interface IPlusAccountAppService : IApplicationService
    {
        Task<bool> GetDoesUserNeedPlusAccount();

        Task ActivatePlusAccount(PlusAccountActivateDto input);
    }
}
