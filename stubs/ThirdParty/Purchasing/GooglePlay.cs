// Stand-in for Unity IAP (UnityEngine.Purchasing.GooglePlay): the store's name.
namespace UnityEngine.Purchasing
{
    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }
}
