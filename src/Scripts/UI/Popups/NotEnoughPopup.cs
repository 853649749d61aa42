using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleJSON;
using System.Collections.Generic;

/**
 * A popup with a title, info text, a icon image, and two texts which can be used to
 * display a players current amount of an item and the cost of a purchase
 */
public class NotEnoughPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text infoText;
    [SerializeField]
    private TextMeshProUGUI amountText;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Button getItButton;

    private ConfigManager configManager;
    private System.Action getItAction;

    public void Open(ItemGroup price, int quantity, User user, string thingBeingBoughtId, string trackingOrigin)
    {
        configManager = GameManager.Instance.configManager;
        var displayPrice = price.GetItemsDisplay(quantity);
        List<int> itemQuantitiesPlayerHas = new List<int>(); /* MUST MATCH PRIORTY ORDER! */
        /* for()each item in displayPrice, get the count of that thats in the player so we can potentially show a 4/10 for gems */
        foreach (var itemAndCost in displayPrice)
        {
            itemQuantitiesPlayerHas.Add(user.QuantityForItem(itemAndCost.Item1));
        }
        Item taggedItem = displayPrice[0].Item1; /*Work with just a single item for now, like orb*/
        JSONObject itemJson = configManager.GetJsonObject("Item." + taggedItem.ItemId + ".NotEnoughConfig");
        string titleString = "Get More [name]";
        string infoString = "";
        getItAction = null;
        if (itemJson["InfoText"] != null)
        {
           infoString = (string)itemJson["InfoText"];
        }
        if (itemJson["TitleText"] != null)
        {
            titleString = (string)itemJson["TitleText"];
        }
        //Only support IAP For Now, which takes and action so we can open the pop up we want to on demand. Also allows for analytics across all buttons.
        if (itemJson["GetItAction"] != null)
        {
            string actionString = (string)itemJson["GetItAction"];
            if (actionString == "IAP")
            {
                getItAction = () =>
                {
                    if (!UIManager.Instance.IsPopupActive(MenuPopups.IapPopup))
                    {
                        var iapPage = UIManager.Instance.ShowPopup(MenuPopups.IapPopup).GetComponent<IapsPage>();
                        if(price.Items.ContainsKey(Item.HardCurrency))
                        {
                            iapPage.Show(0);
                        }
                        else
                        {
                            iapPage.Show(1);
                        }
                    }
                };
            }
        }

        //populate the outlets with the information from json.
        title.text = titleString.Replace("[name]", taggedItem.ItemId );
        infoText.text = infoString.Replace("[name]", taggedItem.ItemId );
        //Display the current quantity of the item, and the cost of the item.
        int count = itemQuantitiesPlayerHas[0]; /*This is important the display must match the correct order of itemGroup added */
        string amountColored = "red";
        if (count >= displayPrice[0].Item2)
        {
            amountColored = "green";
        }
        amountText.text = "<color=" + amountColored + ">" + count + "</color>" + "/" + displayPrice[0].Item2;
        icon.sprite = taggedItem.Icon;
        //configure button will load and do an action, or be inactive if null.
        getItButton.gameObject.SetActive(getItAction != null);
        //trigger analytic event
        if (thingBeingBoughtId != null && trackingOrigin != null)
        {
            AnalyticsManager.Instance.TrackNotEnoughCurrencyShown(user, thingBeingBoughtId, trackingOrigin);
        }
    }

    public void GetIt()
    {
        getItAction();
        Close();
    }

    public void GoBack()
    {
        Close();
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }
}
