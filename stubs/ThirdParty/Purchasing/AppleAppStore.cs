// Stand-in for Unity IAP (UnityEngine.Purchasing.AppleAppStore): the store's name.
namespace UnityEngine.Purchasing
{
    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }
}
