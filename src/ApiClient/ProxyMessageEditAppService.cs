/*
 * Maps IMessageEditAppService onto api/services/app/MessageEdit/{method}. Creating and editing
 * share one JSON POST, and deleting is a DELETE with the id in the query string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Web.Models.AbpUserConfiguration;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyMessageEditAppService : ProxyAppServiceBase, IMessageEditAppService
    {
        public Task<CreateOrUpdateMessageDto> GetIndividualMessageForEdit(GetMessageForEditInputDto input) => GetAsync<CreateOrUpdateMessageDto>("GetIndividualMessageForEdit", input);

        public Task CreateOrEditMessage(CreateOrUpdateMessageDto input) => PostAsync("CreateOrEditMessage", input);

        public Task DeleteMessage(EntityDto<long> input) => DeleteAsync("DeleteMessage", input);

        /// <summary>
        /// The fields of AbpStringValueDto are sent as query parameters; a null value is left out.
        /// </summary>
        public Task<List<RecipientDto>> GetRecipientsForSearch(AbpStringValueDto input) => GetAsync<List<RecipientDto>>("GetRecipientsForSearch", input);

        /// <summary>
        /// A POST, so the search input travels as a JSON body rather than a query string.
        /// </summary>
        public Task<List<UserMessageRecipientDto>> FindUsersForRecipients(GetUsersForRecipientsDto input) => PostAsync<List<UserMessageRecipientDto>>("FindUsersForRecipients", input);
    }
}
