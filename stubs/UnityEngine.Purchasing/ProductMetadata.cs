// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductMetadata: a product as the store shows it (the stand-in
// store has none to give: its products carry no metadata).
namespace UnityEngine.Purchasing
{
    public sealed class ProductMetadata
    {
        internal ProductMetadata()
        {
        }

        public string localizedPriceString { get; private set; }
        public string localizedDescription { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }
}
