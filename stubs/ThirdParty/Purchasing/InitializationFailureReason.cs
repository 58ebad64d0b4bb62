// Stand-in for Unity IAP (UnityEngine.Purchasing.InitializationFailureReason).
namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        PurchasingUnavailable = 0,
        NoProductsAvailable = 1,
        AppNotKnown = 2
    }
}
