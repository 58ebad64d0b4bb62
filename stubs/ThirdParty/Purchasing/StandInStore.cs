// Part of the Unity IAP stand-in, not a Unity type: the store, acting as Google Play. A purchase
// answers on a later frame: OnPurchaseFailed (PaymentDeclined) unless StandInBilling.NextPurchaseSucceeds
// was set, in which case the product gets a transaction id and a receipt (Unity's receipt shape, its
// Payload naming the product as Google Play's does) and goes to ProcessPurchase. The purchases the game
// confirms are listed in StandInBilling.ConfirmedTransactions.
using System;
using System.Collections.Generic;
using System.Text.Json;
using ThirdParty;

namespace UnityEngine.Purchasing
{
    internal sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal const string StoreName = GooglePlay.Name;

        readonly IStoreListener m_Listener;

        internal StandInStore(IStoreListener listener, ProductCollection products)
        {
            m_Listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            var paid = StandInBilling.NextPurchaseSucceeds;
            StandInBilling.NextPurchaseSucceeds = false;
            FrameHook.Ensure();
            FrameHook.Post(() =>
            {
                if (!paid)
                {
                    m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = "GPA.stand-in." + Guid.NewGuid().ToString("N");
                var payload = JsonSerializer.Serialize(new Dictionary<string, object>
                {
                    ["orderId"] = product.transactionID, ["productId"] = product.definition.storeSpecificId, ["purchaseState"] = 0
                });
                product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    ["Store"] = StoreName, ["TransactionID"] = product.transactionID, ["Payload"] = payload
                });
                m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        /// <summary>The stand-in keeps no pending transactions; it notes the confirmation and nothing more.</summary>
        public void ConfirmPendingPurchase(Product product)
        {
            StandInBilling.s_Confirmed.Add(product.transactionID);
        }

        public T GetExtension<T>()
        {
            return this is T ? (T)(object)this : default(T);
        }

        /// <summary>Google Play never defers a purchase, so the listener is never called.</summary>
        public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
    }
}
