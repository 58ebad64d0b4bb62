// Stand-in for Unity IAP (UnityEngine.Purchasing.IAppleExtensions): the App Store's extra features.
using System;

namespace UnityEngine.Purchasing
{
    public interface IAppleExtensions
    {
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }
}
