/*
 * Contract for viewing one message: load it, add a comment and get the full comment list back,
 * delete a comment, and remove the message on the receiver's side.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Messages.Dto;

namespace Ralvavik.Belnetix.Messages
{
    public interface IMessageDetailAppService : IApplicationService
    {
        Task<GetMessageDetailOutputDto> GetMessage(GetMessageDetailInputDto input);

        /// <summary>
        /// Returns all comments of the message.
        /// </summary>
        Task<List<MessageCommentsDto>> CreateMessageComment(CreateMessageCommentDto input);

        Task DeleteComment(EntityDto<long> input);

        /// <summary>
        /// Takes the message id; DeleteMessage in IMessageEditAppService is a separate call.
        /// </summary>
        Task DeleteMessageAsReceiver(EntityDto<long> input);
    }
}
