// Stand-in for Plugin.InAppBilling (Google Play billing, not served here). It always answers unpaid:
// every purchase is declined and no purchase is found. Only a test's own call to RecordPurchase adds one.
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
        Purchased,
        Canceled,
        Deferred
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string TransactionIdentifier { get; set; }
        public PurchaseState State { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message)
        {
        }
    }

    public class InAppBillingImplementation
    {
        readonly List<InAppBillingPurchase> _purchases = new List<InAppBillingPurchase>();

        /// <summary>
        /// For tests only: records a purchase that GetPurchasesAsync then finds.
        /// </summary>
        public void RecordPurchase(string productId)
        {
            _purchases.Add(new InAppBillingPurchase { ProductId = productId, TransactionIdentifier = Guid.NewGuid().ToString(), State = PurchaseState.Purchased });
        }

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType) =>
            throw new InAppBillingPurchaseException("Declined: " + productId + " cannot be bought here");

        public Task<bool> FinalizePurchaseAsync(params string[] transactionIdentifier) => Task.FromResult(false);

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>(_purchases.ToList());
    }

    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;

        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }
}
