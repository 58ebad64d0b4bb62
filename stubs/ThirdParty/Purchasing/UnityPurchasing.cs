// Stand-in for Unity IAP (UnityEngine.Purchasing.UnityPurchasing): initialization answers on a later
// frame, with the registered products (Unity's fake-store texts and price, no receipts), or fails
// when none were registered.
using System.Linq;
using ThirdParty;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.products.ToArray();
            FrameHook.Ensure();
            FrameHook.Post(() =>
            {
                if (definitions.Length == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var products = definitions.Select(d => new Product(d, new ProductMetadata("$0.01", "Fake title for " + d.id, "Fake description", "USD", 0.01m)));
                var store = new StandInStore(listener, new ProductCollection(products.ToArray()));
                listener.OnInitialized(store, store);
            });
        }
    }
}
