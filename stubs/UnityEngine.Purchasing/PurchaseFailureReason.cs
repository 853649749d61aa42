// Stand-in for Unity IAP's UnityEngine.Purchasing.PurchaseFailureReason: why a purchase failed (the stand-in store
// declines every payment unless a test set UnityPurchasing.PaymentsSucceed).
namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        UserCancelled,
        PaymentDeclined,
    }
}
