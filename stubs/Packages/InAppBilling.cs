// Stand-in for Plugin.InAppBilling (not served here): a store that connects and prices the three Pro passes from
// a small catalogue of its own. It answers every purchase unpaid (null) and holds no purchases, unless a test's own
// call has set CompletedPurchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }
    public enum ConsumptionState { NoYetConsumed, Consumed }
    public enum PurchaseState { Purchased }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public ConsumptionState ConsumptionState { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception { }

    public sealed class InAppBilling
    {
        static readonly Dictionary<string, string> catalogue = new Dictionary<string, string>
        {
            { "promonthlysingle1", "$9" }, { "proseasonalsingle1", "$27" }, { "proannuallysingle1", "$49" }
        };

        // Only a test sets this: the purchase that the store completes.
        public InAppBillingPurchase CompletedPurchase { get; set; }

        /// <summary>
        /// Always connects, where the plugin gives false when the store can't be reached.
        /// </summary>
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);
        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            // Prices come from the fixed catalogue, and ids outside it are dropped. The item type
            // is ignored, where the plugin asks the platform store.
            return Task.FromResult(productIds.Where(catalogue.ContainsKey)
                .Select(id => new InAppBillingProduct { ProductId = id, LocalizedPrice = catalogue[id] }));
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            return Task.FromResult(CompletedPurchase == null ? Enumerable.Empty<InAppBillingPurchase>() : new[] { CompletedPurchase });
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            return Task.FromResult(CompletedPurchase?.ProductId == productId ? CompletedPurchase : null);
        }

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken) => Task.FromResult(CompletedPurchase?.PurchaseToken == purchaseToken);

        public Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier)
        {
            if (CompletedPurchase?.ProductId != productId)
                return Task.FromResult(false);
            CompletedPurchase.ConsumptionState = ConsumptionState.Consumed;
            return Task.FromResult(true);
        }
    }

    public static class CrossInAppBilling
    {
        public static InAppBilling Current { get; } = new InAppBilling();
    }
}
