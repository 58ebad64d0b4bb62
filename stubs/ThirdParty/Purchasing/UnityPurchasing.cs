// Stand-in for Unity IAP (UnityEngine.Purchasing.UnityPurchasing): initialization answers on a later
// frame, with the registered products priced by the stand-in's catalogue (no receipts), or fails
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
                var products = definitions.Select((d, i) => StandInCatalogue.Product(d, i));
                var store = new StandInStore(listener, new ProductCollection(products.ToArray()));
                listener.OnInitialized(store, store);
            });
        }
    }
}
