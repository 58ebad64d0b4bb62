// Part of the Unity IAP stand-in, not a Unity type: the test switch of the billing stand-in. Every
// purchase fails as unpaid unless a test's own call has set NextPurchaseSucceeds; no start or
// setting sets it.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class StandInBilling
    {
        /// <summary>When set, the next purchase is paid (and the switch turns off again).</summary>
        public static bool NextPurchaseSucceeds { get; set; }

        internal static readonly List<string> s_Confirmed = new List<string>();

        /// <summary>The transaction ids of the purchases that the game confirmed, in order.</summary>
        public static IReadOnlyList<string> ConfirmedTransactions { get { return s_Confirmed; } }
    }
}
