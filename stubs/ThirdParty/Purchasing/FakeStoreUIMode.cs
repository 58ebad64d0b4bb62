// Stand-in for Unity IAP (UnityEngine.Purchasing.FakeStoreUIMode).
namespace UnityEngine.Purchasing
{
    public enum FakeStoreUIMode
    {
        StandardUser = 1
    }
}
