// Stand-in for the Plugin.InAppBilling package: the store answers unpaid; only a test may add a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Unknown,
        Purchased,
        Canceled,
        Pending
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }

        public string ProductId { get; set; }

        public string PurchaseToken { get; set; }

        public DateTime TransactionDateUtc { get; set; }

        public PurchaseState State { get; set; }
    }

    public static class CrossInAppBilling
    {
        private static readonly List<(ItemType Type, InAppBillingPurchase Purchase)> Purchases = new List<(ItemType, InAppBillingPurchase)>();

        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();

        /// <summary>
        /// For tests only: the store then lists this purchase as the user's.
        /// </summary>
        public static void AddPurchaseForTest(ItemType itemType, InAppBillingPurchase purchase)
        {
            lock (Purchases)
            {
                Purchases.Add((itemType, purchase));
            }
        }

        internal static IEnumerable<InAppBillingPurchase> Of(ItemType itemType)
        {
            lock (Purchases)
            {
                return Purchases.Where(p => p.Type == itemType).Select(p => p.Purchase).ToList();
            }
        }
    }

    public class InAppBillingImplementation
    {
        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) => Task.FromResult(CrossInAppBilling.Of(itemType));

        /// <summary>
        /// No payment can be made here: every attempt fails (null).
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType) => Task.FromResult<InAppBillingPurchase>(null);

        /// <summary>
        /// True only for a token of a listed purchase.
        /// </summary>
        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken) =>
            Task.FromResult(CrossInAppBilling.Of(ItemType.InAppPurchase).Concat(CrossInAppBilling.Of(ItemType.Subscription)).Any(p => p.PurchaseToken == purchaseToken));
    }
}
