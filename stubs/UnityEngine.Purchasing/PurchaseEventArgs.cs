// Stand-in for Unity IAP's UnityEngine.Purchasing.PurchaseEventArgs: a paid purchase.
namespace UnityEngine.Purchasing
{
    public sealed class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }

        public Product purchasedProduct { get; private set; }
    }
}
