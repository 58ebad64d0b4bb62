// Stand-in for Unity IAP (UnityEngine.Purchasing.StandardPurchasingModule): the module of the stores;
// the fake-store mode is held and nothing more.
namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

        StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance()
        {
            return s_Instance;
        }

        public FakeStoreUIMode useFakeStoreUIMode { get; set; }
    }
}
