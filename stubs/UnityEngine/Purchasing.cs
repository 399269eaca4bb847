// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing service: every purchase answers unpaid
// and it holds no receipts; only a test's own call may record a paid product.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    /// <summary>A store request that the store answers a second later, as its dialog would.</summary>
    public class StoreOperation : AsyncOperation
    {
        private readonly float answerTime = Time.time + 1f;
        public override bool isDone { get { return Time.time >= answerTime; } }
        public PurchaseFailureReason? failureReason { get; internal set; }
    }

    public static class BillingStore
    {
        static readonly HashSet<string> paid = new HashSet<string>();
        static readonly List<string> receipts = new List<string>();

        /// <summary>For tests only: the store will take payment for this product once.</summary>
        public static void RecordPaidProduct(string productId) { paid.Add(productId); }
        /// <summary>For tests only: the store reports this durable product as owned.</summary>
        public static void RecordReceipt(string productId) { receipts.Add(productId); }

        public static StoreOperation InitiatePurchase(string productId)
        {
            var op = new StoreOperation();
            if (!paid.Remove(productId)) op.failureReason = PurchaseFailureReason.PaymentDeclined;
            Debug.Log("Billing: " + productId + (op.failureReason == null ? " paid" : " not paid"));
            return op;
        }
        public static StoreOperation RestoreTransactions() { return new StoreOperation(); }
        public static IList<string> ownedProducts { get { return receipts.AsReadOnly(); } }

        internal static void Reset() { paid.Clear(); receipts.Clear(); }
    }
}
