// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductDefinition: a product's id and type.
namespace UnityEngine.Purchasing
{
    public sealed class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; private set; }
        public ProductType type { get; private set; }
    }
}
