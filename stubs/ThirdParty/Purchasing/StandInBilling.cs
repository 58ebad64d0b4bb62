// Part of the Unity IAP stand-in, not a Unity type: the test switch of the billing stand-in. Every
// purchase fails as unpaid unless a test's own call has set NextPurchaseSucceeds; no start or
// setting sets it.
namespace UnityEngine.Purchasing
{
    public static class StandInBilling
    {
        /// <summary>When set, the next purchase is paid (and the switch turns off again).</summary>
        public static bool NextPurchaseSucceeds { get; set; }
    }
}
