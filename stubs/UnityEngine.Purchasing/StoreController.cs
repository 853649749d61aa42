// The billing stand-in's own part (not a Unity IAP API): the store that UnityPurchasing.Initialize reports. A
// purchase answers on the loop: paid (a new transaction id, then the listener's ProcessPurchase) only when a test has
// set UnityPurchasing.PaymentsSucceed, else OnPurchaseFailed with PaymentDeclined.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    internal sealed class StoreController : IStoreController, IExtensionProvider
    {
        readonly IStoreListener listener;

        public StoreController(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection(definitions.ConvertAll(d => new Product(d)).ToArray());
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            UnityPurchasing.Later(() =>
            {
                if (UnityPurchasing.PaymentsSucceed)
                {
                    product.transactionID = Guid.NewGuid().ToString("N");
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                else
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            });
        }
    }
}
