// Stand-in for Unity IAP (UnityEngine.Purchasing.ProductType).
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable = 0
    }
}
