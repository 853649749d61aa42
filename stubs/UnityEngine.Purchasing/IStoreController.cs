// Stand-in for Unity IAP's UnityEngine.Purchasing.IStoreController: the store's products and buying one.
namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }
}
