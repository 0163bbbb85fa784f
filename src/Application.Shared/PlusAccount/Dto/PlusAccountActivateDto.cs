using System;

namespace Ralvavik.Belnetix.PlusAccount.Dto
{
    public class PlusAccountActivateDto
    {
        /// <summary>
        /// The purchase's transaction date, in UTC.
        /// </summary>
        public DateTime SubscriptionStartDateTime { get; set; }
    }
}
