// Stand-in for Unity IAP's UnityEngine.Purchasing.Product: a product of the store, and the transaction of its
// purchase. The stand-in store has no price list: its metadata is blank (no price, "USD").
namespace UnityEngine.Purchasing
{
    public sealed class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get { return true; } }
        public string transactionID { get; internal set; }
    }
}
