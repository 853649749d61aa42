// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductMetadata: a product as the store shows it (the stand-in
// store has no catalogue of its own: no description or price; currency "USD").
namespace UnityEngine.Purchasing
{
    public sealed class ProductMetadata
    {
        internal ProductMetadata()
        {
        }

        public string localizedPriceString { get; private set; } = string.Empty;
        public string localizedDescription { get; private set; } = string.Empty;
        public string isoCurrencyCode { get; private set; } = "USD";
        public decimal localizedPrice { get; private set; }
    }
}
