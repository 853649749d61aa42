/*
 * Works like the champs tab, but over SkinManager's skins. Init clears the old cells, builds one
 * cell per skin that has a primary offer, and selects the first. ChangeChamp, named as on the
 * champs tab, records the skin and offer and highlights the cell whose skinRef matches. It then
 * fills the image, upper-cased name and description, and shows either the owned label or the buy
 * button with its price. After a purchase, OnBuyButton's callback reruns ChangeChamp so the owned
 * label appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The shop's outfits: a cell for each outfit for sale (in SkinShopOrder), and the selected outfit with its price
// and buy button.
public class ShopTabSkins : MonoBehaviour
{
    [SerializeField] private UIChamp uiSkinPrefab;
    [SerializeField] private GameObject skinContainer;
    [SerializeField] private Image skinImage;
    [SerializeField] private Text skinNameText;
    [SerializeField] private Text skinDescriptionText;
    [SerializeField] private GameObject ownedLabel;
    [SerializeField] private GameObject buyButton;
    [SerializeField] private Image priceIcon;
    [SerializeField] private Text priceText;

    private List<UIChamp> skinCells = new List<UIChamp>();
    private Skin currentSkin;
    private ShopOffer currentOffer;

    public void Init()
    {
        foreach (UIChamp cell in skinCells)
        {
            // Old cells go first, so the outfit list never holds the same skin twice after
            // repeated opens.
            Destroy(cell.gameObject);
        }
        skinCells.Clear();

        User user = GameManager.Instance.userData.User;
        // Only skins for sale are sorted. OrderBy is stable, so skins with equal SkinShopOrder
        // keep the order AllSkins gives them.
        foreach (Skin skin in SkinManager.Instance.AllSkins().Where(skin => skin.PrimaryOffer != null).OrderBy(skin => skin.SkinShopOrder))
        {
            UIChamp cell = Instantiate(uiSkinPrefab);
            cell.Init(skin, this, skin.PrimaryOffer, user);
            cell.transform.SetParent(skinContainer.transform, false);
            skinCells.Add(cell);
        }

        if (skinCells.Count > 0)
        {
            // The first cell is the skin with the lowest SkinShopOrder.
            ChangeChamp(skinCells[0].skinRef, skinCells[0].ShopOffer);
        }
    }

    public void ChangeChamp(Skin skin, ShopOffer offer)
    {
        currentSkin = skin;
        currentOffer = offer;

        foreach (UIChamp cell in skinCells)
        {
            if (cell.skinRef == skin)
                cell.SelectChamp();
            else
                cell.DeselectChamp();
        }

        skinImage.sprite = skin.Image;
        skinNameText.text = skin.Name.ToUpper();
        skinDescriptionText.text = skin.DescriptionText;

        bool owned = GameManager.Instance.userData.User.GetOwnedStatus(skin) == OwnedStatus.Owned;
        ownedLabel.SetActive(owned);
        // Hidden for an owned skin or one with no offer; SelectSkin can pass a null PrimaryOffer.
        buyButton.SetActive(!owned && offer != null);
        if (!owned && offer != null)
        {
            List<Tuple<Item, int>> prices = offer.Prices.GetItemsDisplay();
            // Only a one-item price sets icon and amount; with more items they keep earlier
            // values.
            if (prices.Count == 1)
            {
                priceIcon.sprite = prices[0].Item1.ShopIcon;
                priceText.text = prices[0].Item2.ToString();
            }
        }
    }

    public void OnBuyButton()
    {
        // After a purchase, the same skin is redrawn so its owned label replaces the buy button.
        GetComponentInParent<ShopPage>().Buy(currentOffer, () => ChangeChamp(currentSkin, currentOffer));
    }
}
