// Stand-in for Unity IAP (UnityEngine.Purchasing.ProductCollection): the products the store knows.
using System;

namespace UnityEngine.Purchasing
{
    public class ProductCollection
    {
        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        public Product[] all { get; private set; }

        public Product WithStoreSpecificID(string id)
        {
            return Array.Find(all, p => p.definition.storeSpecificId == id);
        }
    }
}
