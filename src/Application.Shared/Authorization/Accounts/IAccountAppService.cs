/*
 * Contract for account actions, one method per input type in AccountDtos; only the tenant check
 * and the mobile password reset return data.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;

namespace Ralvavik.Belnetix.Authorization.Accounts
{
    public interface IAccountAppService : IApplicationService
    {
        Task<IsTenantAvailableOutput> IsTenantAvailable(IsTenantAvailableInput input);

        Task SendPasswordResetCode(SendPasswordResetCodeInput input);

        Task SendSchoolCodesForEmailAddress(SendSchoolCodesInput input);

        Task ActivateEmail(ActivateEmailInput input);

        Task<ResetPasswordOutput> ResetPasswordMobile(ResetPasswordInput input);
    }
}
