using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;

namespace Ralvavik.Belnetix.Helpers
{
    /// <summary>
    /// The plus account is a store subscription.
    /// </summary>
    public static class PurchaseHelper
    {
        public const string PlusAccountProductId = "plusaccount";

        /// <summary>
        /// The user's purchased plus subscription, or null when there is none or the store cannot
        /// be reached.
        /// </summary>
        public static async Task<InAppBillingPurchase> GetActivePlusPurchase()
        {
            var billing = CrossInAppBilling.Current;
            if (!await billing.ConnectAsync())
            {
                return null;
            }

            try
            {
                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                return purchases?.FirstOrDefault(p => p.ProductId == PlusAccountProductId && p.State == PurchaseState.Purchased);
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Null when the purchase fails, is cancelled or the store cannot be reached.
        /// </summary>
        public static async Task<InAppBillingPurchase> PurchaseProduct()
        {
            var billing = CrossInAppBilling.Current;
            if (!await billing.ConnectAsync())
            {
                return null;
            }

            try
            {
                return await billing.PurchaseAsync(PlusAccountProductId, ItemType.Subscription);
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Tells the store the purchase was handed out; an unacknowledged purchase is refunded.
        /// </summary>
        public static async Task AcknowledgePurchaseAsync(string purchaseToken)
        {
            var billing = CrossInAppBilling.Current;
            if (!await billing.ConnectAsync())
            {
                return;
            }

            try
            {
                await billing.AcknowledgePurchaseAsync(purchaseToken);
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }
    }
}
