/*
 * Maps IMessageDetailAppService onto api/services/app/MessageDetail/{method}. The message is read
 * with a GET, and both deletes send their EntityDto as query parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyMessageDetailAppService : ProxyAppServiceBase, IMessageDetailAppService
    {
        public Task<GetMessageDetailOutputDto> GetMessage(GetMessageDetailInputDto input) => GetAsync<GetMessageDetailOutputDto>("GetMessage", input);

        /// <summary>
        /// Posting a comment returns the comment list as the server sends it back.
        /// </summary>
        public Task<List<MessageCommentsDto>> CreateMessageComment(CreateMessageCommentDto input) => PostAsync<List<MessageCommentsDto>>("CreateMessageComment", input);

        public Task DeleteComment(EntityDto<long> input) => DeleteAsync("DeleteComment", input);

        public Task DeleteMessageAsReceiver(EntityDto<long> input) => DeleteAsync("DeleteMessageAsReceiver", input);
    }
}
