// Stand-in for Unity IAP's UnityEngine.Purchasing.StandardPurchasingModule: the platform's store (here the billing
// stand-in's).
namespace UnityEngine.Purchasing
{
    public sealed class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }
}
