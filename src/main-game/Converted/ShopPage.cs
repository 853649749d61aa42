/*
 * Each Show rebuilds both tabs and then opens the champs tab, so the tab last viewed is not kept.
 * Exactly one tab object is active at a time. SelectChamp and SelectSkin switch to the right tab
 * before selecting, so callers can open the shop on a given item. The tabs call Buy with an offer
 * and a callback that refreshes their panel.
 */
using System;
using UnityEngine;

// The shop tab: champs and outfits for sale for coins and gems, one tab each.
public class ShopPage : MenuPage
{
    [SerializeField]
    private ShopTabChamps champsTab;
    [SerializeField]
    private ShopTabSkins skinsTab;

    public override void Show()
    {
        base.Show();
        BottomTabBar.Init(BottomBarTab.ShopPage);

        // Each Init destroys the tab's old cells, rebuilds them and selects the first item.
        champsTab.Init();
        skinsTab.Init();
        ShowChampsTab();
    }

    public void OnChampsTabButton()
    {
        ShowChampsTab();
        AnalyticsManager.Instance.TrackShopTabTapped(GameManager.Instance.userData.User, "Champs");
    }

    public void OnSkinsTabButton()
    {
        ShowSkinsTab();
        AnalyticsManager.Instance.TrackShopTabTapped(GameManager.Instance.userData.User, "Outfits");
    }

    public void SelectChamp(Champ champ)
    {
        ShowChampsTab();
        // The champ's primary offer is passed as is; a null offer hides the buy button in
        // ChangeChamp.
        champsTab.ChangeChamp(champ, champ.PrimaryOffer);
    }

    public void SelectSkin(Skin skin)
    {
        ShowSkinsTab();
        skinsTab.ChangeChamp(skin, skin.PrimaryOffer);
    }

    private void ShowChampsTab()
    {
        champsTab.gameObject.SetActive(true);
        skinsTab.gameObject.SetActive(false);
    }

    private void ShowSkinsTab()
    {
        champsTab.gameObject.SetActive(false);
        skinsTab.gameObject.SetActive(true);
    }

    // Buys the offer with the player's currencies: the player confirms the price, or is told what is missing
    public void Buy(ShopOffer offer, Action onBought)
    {
        User user = GameManager.Instance.userData.User;
        // One of the item group is bought for one of the price group; when didBuy is false this
        // callback does nothing.
        user.BuyItemGroupWithItemGroup(offer.Items, 1, offer.Prices, 1, (bool didBuy) =>
        {
            if (didBuy)
            {
                ObjectiveEvents.RegisterBuyShopItemEvent(offer);
                AnalyticsManager.Instance.TrackShopOfferBought(user, offer);

                // The save gets an empty callback, so the currency refresh, popup and onBought
                // don't wait for it.
                GameManager.Instance.saveStateManager.UpdateUser(user, delegate () { });
                UIManager.Instance.UpdateCurrencies();
                UIManager.Instance.OpenInformationPopup("Success", "Thank you for your purchase!", false);
                onBought();
            }
        }, offer.ShopOfferId, "Shop");
    }
}
