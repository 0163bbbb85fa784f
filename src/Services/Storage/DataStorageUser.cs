using System.Collections.Generic;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Sessions.Dto;

namespace Ralvavik.Belnetix.Services.Storage
{
    /// <summary>
    /// A stored account: its tokens and who it is.
    /// </summary>
    public class DataStorageUser
    {
        public AbpAuthenticateResultModel AuthenticateResult { get; set; }

        public GetCurrentLoginInformationsOutput LoginInfo { get; set; }

        /// <summary>Group notices this account dismissed: group id to the user ids the notice was about.</summary>
        public Dictionary<long, List<long>> DismissedGroupNotifications { get; set; }
    }
}
