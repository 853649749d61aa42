using UnityEngine;
using UnityEngine.Purchasing;

// The in-app store: sells the IAP offers (config "IAPOffer") through the platform's store, set up once the config is
// loaded. A paid purchase grants what the offer holds and its ad-free days, records the transaction and saves the
// user; a failed one is reported.
public class Purchaser : MonoBehaviour, IStoreListener
{
    private IStoreController storeController;
    private bool isInitializing;

    void Update()
    {
        if (!isInitializing && GameManager.Instance.IsConfigLoaded)
        {
            isInitializing = true;

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var kvp in GameManager.Instance.iapManager.iapOffers)
            {
                builder.AddProduct(kvp.Value.ProductId, ProductType.Consumable);
            }
            UnityPurchasing.Initialize(this, builder);
        }
    }

    // Throws while the store is not set up, null when the store has no price for it (the caller then shows the
    // offer's config texts)
    public ProductMetadata GetMetadataForProductId(IapOffer offer)
    {
        ProductMetadata metadata = storeController.products.WithID(offer.ProductId).metadata;
        return string.IsNullOrEmpty(metadata.localizedPriceString) ? null : metadata;
    }

    public void BuyProductID(IapOffer offer)
    {
        AnalyticsManager.Instance.TrackRequestBuyIAP(GameManager.Instance.userData.User, offer.ProductId);
        storeController.InitiatePurchase(storeController.products.WithID(offer.ProductId));
    }

    // The store hands back the purchases it still holds when it starts on this platform; there is nothing to ask for
    public void RestorePurchases()
    {
        BLLogger.Log("RestorePurchases: purchases are restored when the store starts on " + Application.platform);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        BLLogger.LogError("IAP store failed to start: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        User user = GameManager.Instance.userData.User;
        IapOffer offer = GameManager.Instance.iapManager.GetIapOfferForStoreId(args.purchasedProduct.definition.id);

        user.AddItemGroup(offer.Items, 1);
        if (offer.AdRemoveDays > 0)
        {
            user.OnAdBlockBought(offer.AdRemoveDays);
        }
        user.AddIAPTransaction(offer);
        GameManager.Instance.saveStateManager.UpdateUser(user, () => { });

        UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(offer.Items, 1);
        AnalyticsManager.Instance.TrackConsummableIapComplete(user, offer, args);

        if (UIManager.Instance.IsPopupActive(MenuPopups.IapPopup))
        {
            UIManager.Instance.GetActivePopup(MenuPopups.IapPopup).GetComponent<IapsPage>().ResetPage();
        }

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        BLLogger.Log("IAP purchase of " + product.definition.id + " failed: " + reason);
        AnalyticsManager.Instance.TrackIapFailed(GameManager.Instance.userData.User, product.definition.id, reason);
    }
}
