// Stand-in for the backend: the plus account; nobody has one until their own purchase is activated.
using System;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.PlusAccount;
using Ralvavik.Belnetix.PlusAccount.Dto;

namespace StandIn.Server
{
    public partial class User
    {
        /// <summary>When the activated purchase started, in UTC; none means no plus account.</summary>
        public DateTime? PlusAccountStartDate { get; set; }
    }

    public class PlusAccountAppService : AppServiceBase, IPlusAccountAppService
    {
        /// <summary>Everyone needs one until they activated a purchase.</summary>
        public Task<bool> GetDoesUserNeedPlusAccount()
        {
            return Task.FromResult(CurrentUser.PlusAccountStartDate == null);
        }

        public Task ActivatePlusAccount(PlusAccountActivateDto input)
        {
            if (input.SubscriptionStartDateTime == default)
            {
                throw new UserFriendlyException("No purchase was sent.");
            }

            CurrentUser.PlusAccountStartDate = input.SubscriptionStartDateTime.ToUniversalTime();
            return Task.CompletedTask;
        }
    }
}
