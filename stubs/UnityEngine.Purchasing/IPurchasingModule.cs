// Stand-in for Unity IAP's IPurchasingModule: a store a ConfigurationBuilder uses.
namespace UnityEngine.Purchasing
{
    public interface IPurchasingModule
    {
    }
}
