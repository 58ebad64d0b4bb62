// Stand-in for Unity IAP (UnityEngine.Purchasing.PurchaseFailureReason).
namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        PaymentDeclined = 5
    }
}
