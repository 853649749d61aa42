// Stand-in for Unity IAP's UnityEngine.Purchasing.IExtensionProvider: the store's platform extensions (the
// stand-in store has none).
namespace UnityEngine.Purchasing
{
    public interface IExtensionProvider
    {
    }
}
