// Part of the Unity IAP stand-in, not a Unity type: the store's catalogue. Each registered product gets
// a price from the store's price tiers, in the order the game registered them, with Unity's fake-store
// title and description.
using System.Globalization;

namespace UnityEngine.Purchasing
{
    internal static class StandInCatalogue
    {
        static readonly decimal[] s_Tiers = { 0.99m, 4.99m, 9.99m, 19.99m, 49.99m, 99.99m };

        internal static Product Product(ProductDefinition definition, int index)
        {
            var price = s_Tiers[index % s_Tiers.Length];
            var priceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
            return new Product(definition, new ProductMetadata(priceString, "Fake title for " + definition.id, "Fake description", "USD", price));
        }
    }
}
