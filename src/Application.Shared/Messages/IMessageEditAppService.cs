/*
 * Contract for writing messages: load one for editing, save it, delete it, search recipients by
 * text, and look up users to add as recipients.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Web.Models.AbpUserConfiguration;
using Ralvavik.Belnetix.Messages.Dto;

namespace Ralvavik.Belnetix.Messages
{
    public interface IMessageEditAppService : IApplicationService
    {
        Task<CreateOrUpdateMessageDto> GetIndividualMessageForEdit(GetMessageForEditInputDto input);

        Task CreateOrEditMessage(CreateOrUpdateMessageDto input);

        Task DeleteMessage(EntityDto<long> input);

        /// <summary>
        /// The search text arrives wrapped in AbpStringValueDto.
        /// </summary>
        Task<List<RecipientDto>> GetRecipientsForSearch(AbpStringValueDto input);

        Task<List<UserMessageRecipientDto>> FindUsersForRecipients(GetUsersForRecipientsDto input);
    }
}
