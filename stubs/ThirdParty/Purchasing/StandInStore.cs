// Part of the Unity IAP stand-in, not a Unity type: the store, acting as Google Play. A purchase
// answers on a later frame: OnPurchaseFailed (PaymentDeclined) unless StandInBilling.NextPurchaseSucceeds
// was set, in which case the product gets a transaction id and receipt and goes to ProcessPurchase.
using System;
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
                product.receipt = "{\"Store\":\"" + StoreName + "\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"stand-in\"}";
                m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        /// <summary>The stand-in keeps no pending transactions, so there is nothing to finish.</summary>
        public void ConfirmPendingPurchase(Product product) { }

        public T GetExtension<T>()
        {
            return this is T ? (T)(object)this : default(T);
        }

        /// <summary>Google Play never defers a purchase, so the listener is never called.</summary>
        public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
    }
}
