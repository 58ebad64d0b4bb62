// Stand-in for Unity IAP (UnityEngine.Purchasing.IExtensionProvider): a store's extra features.
namespace UnityEngine.Purchasing
{
    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }
}
