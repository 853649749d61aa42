// Stand-in for Unity IAP's UnityEngine.Purchasing.ConfigurationBuilder: the products a store is set up with.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public sealed class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // Ignores the modules, which Unity IAP uses to set up its stores.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }
}
