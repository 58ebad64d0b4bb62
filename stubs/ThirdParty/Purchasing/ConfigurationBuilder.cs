// Stand-in for Unity IAP (UnityEngine.Purchasing.ConfigurationBuilder): the products to register,
// each with its id in the store that the stand-in acts as.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            var storeSpecificId = storeIDs == null ? null : storeIDs.ForStore(StandInStore.StoreName);
            products.Add(new ProductDefinition(id, storeSpecificId ?? id));
            return this;
        }
    }
}
