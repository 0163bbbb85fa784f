/*
 * Maps IMessageListAppService onto api/services/app/MessageList/{method}. The paged input's fields
 * are sent as query parameters.
 */
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyMessageListAppService : ProxyAppServiceBase, IMessageListAppService
    {
        public Task<PagedResultDto<UserMessagesDto>> GetUserMessages(GetUserMessagesInputDto input) => GetAsync<PagedResultDto<UserMessagesDto>>("GetUserMessages", input);
    }
}
