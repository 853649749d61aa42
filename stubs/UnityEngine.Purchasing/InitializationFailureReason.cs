// Stand-in for Unity IAP's UnityEngine.Purchasing.InitializationFailureReason (the stand-in store always starts).
namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
    }
}
