/*
 * Init destroys the previous cells and makes one for each active champ that has a primary offer,
 * then selects the first. ShopPage calls it on every Show. ChangeChamp records the current champ
 * and offer, highlights the matching cell, and fills the detail panel. An owned champ gets the
 * owned label; an unowned champ with an offer gets the buy button and price. OnBuyButton passes
 * the current offer to the parent ShopPage and reruns ChangeChamp after a purchase, so the panel
 * switches to owned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The shop's champs: a cell for each champ for sale, and the selected champ with its price and buy button.
public class ShopTabChamps : MonoBehaviour
{
    [SerializeField] private UIChamp uiChampPrefab;
    [SerializeField] private GameObject champContainer;
    [SerializeField] private Image champImage;
    [SerializeField] private Text champNameText;
    [SerializeField] private Text champDescriptionText;
    [SerializeField] private GameObject ownedLabel;
    [SerializeField] private GameObject buyButton;
    [SerializeField] private Image priceIcon;
    [SerializeField] private Text priceText;

    private List<UIChamp> champCells = new List<UIChamp>();
    private Champ currentChamp;
    private ShopOffer currentOffer;

    public void Init()
    {
        // Cells from an earlier Init are removed, so reopening the shop doesn't duplicate them.
        foreach (UIChamp cell in champCells)
        {
            Destroy(cell.gameObject);
        }
        champCells.Clear();

        User user = GameManager.Instance.userData.User;
        foreach (Champ champ in ChampManager.Instance.ActiveChamps())
        {
            // Only champs that are for sale
            if (champ.PrimaryOffer == null)
                continue;

            UIChamp cell = Instantiate(uiChampPrefab);
            cell.Init(champ, this, champ.PrimaryOffer, user);
            cell.transform.SetParent(champContainer.transform, false);
            champCells.Add(cell);
        }

        // With no champ for sale, nothing is selected and the panel keeps whatever it showed
        // before.
        if (champCells.Count > 0)
        {
            ChangeChamp(champCells[0].champRef, champCells[0].ShopOffer);
        }
    }

    public void ChangeChamp(Champ champ, ShopOffer offer)
    {
        currentChamp = champ;
        currentOffer = offer;

        foreach (UIChamp cell in champCells)
        {
            if (cell.champRef == champ)
                cell.SelectChamp();
            else
                cell.DeselectChamp();
        }

        champImage.sprite = champ.DefaultSkin.Image;
        champNameText.text = champ.champName.ToUpper();
        champDescriptionText.text = champ.DescriptionText;

        bool owned = GameManager.Instance.userData.User.GetOwnedStatus(champ) == OwnedStatus.Owned;
        ownedLabel.SetActive(owned);
        // Only shown for an unowned champ with an offer; SelectChamp can pass a champ whose
        // PrimaryOffer is null.
        buyButton.SetActive(!owned && offer != null);
        if (!owned && offer != null)
        {
            List<Tuple<Item, int>> prices = offer.Prices.GetItemsDisplay();
            // A price made of one item sets the icon and amount; otherwise these two fields are
            // left as they were.
            if (prices.Count == 1)
            {
                priceIcon.sprite = prices[0].Item1.ShopIcon;
                priceText.text = prices[0].Item2.ToString();
            }
        }
    }

    public void OnBuyButton()
    {
        // The ShopPage this tab sits under does the purchase; the callback redraws the same champ
        // so its owned state shows.
        GetComponentInParent<ShopPage>().Buy(currentOffer, () => ChangeChamp(currentChamp, currentOffer));
    }
}
