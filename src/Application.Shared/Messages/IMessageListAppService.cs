/*
 * Contract that pages user messages according to a GetUserMessagesInputDto.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Messages.Dto;

namespace Ralvavik.Belnetix.Messages
{
    public interface IMessageListAppService : IApplicationService
    {
        Task<PagedResultDto<UserMessagesDto>> GetUserMessages(GetUserMessagesInputDto input);
    }
}
