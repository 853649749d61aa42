/*
 * Drives the champion-and-outfit picker shown before a campaign game. Show stores the game,
 * selects the local player's champ, rebuilds the header and champ list, and hides the power detail
 * dialog. ChangeChamp rebuilds skinsList, and ChangeSkin and UpdateUI keep skinIndex, currentSkin
 * and every panel in step with it. OnStart checks ownership, equips the chosen outfit through a
 * confirmation popup when it differs from the equipped one, then writes the skin into the game and
 * closes. BuyChamp and DoEquipSkin change user data and then redraw through UpdateUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CampaignLobbyPopup : MonoBehaviour
{
    [SerializeField] private UIChamp uiChampPrefab;
    [SerializeField] private GameObject champContainer;

    [SerializeField] private Text p1NameText;
    [SerializeField] private Text p2NameText;

    [SerializeField] private Image p1ChampImage;
    [SerializeField] private Image p2ChampImage;

    [SerializeField] private Text ChampNameText;
    [SerializeField] private Text SkinNameText;
    [SerializeField] private Text ChampDescriptionText;
    [SerializeField] private GameObject Power1;
    [SerializeField] private GameObject Power2;
    [SerializeField] private Image Power1Image;
    [SerializeField] private Text Power1Count;
    [SerializeField] private GameObject Power1Infinity;
    [SerializeField] private Image Power2Image;
    [SerializeField] private Text Power2Count;
    [SerializeField] private GameObject Power2Infinity;
    [SerializeField] private GameObject outfitBox;
    [SerializeField] private GameObject ownedSkinState;
    [SerializeField] private GameObject equipSkinState;
    [SerializeField] private GameObject equippedSkinState;
    [SerializeField] private GameObject buyChampState;
    [SerializeField] private Image buySkinPriceIcon;
    [SerializeField] private Text buySkinPriceText;
    [SerializeField] private GameObject detailDialog;
    [SerializeField] private Text detailPowerName;
    [SerializeField] private Text detailPowerDescription;
    [SerializeField] private Text detailUsesDescription;
    [SerializeField] private Button playButton;
    [SerializeField] private Button playButtonDisabled;
    [SerializeField] private Image tileIcon;
    [SerializeField] private Text tileLetter;
    [SerializeField] private Image localProfileIcon;
    [SerializeField] private Text localProfileLetter;
    [SerializeField] private Image heroBookContainer;
    [SerializeField] private Sprite ownedBookSprite;
    [SerializeField] private Sprite unownedBookSprite;
    [SerializeField] private Sprite unknownChampIcon;

    [SerializeField] private GameObject easyBorder;
    [SerializeField] private GameObject mediumBorder;
    [SerializeField] private GameObject hardBorder;

    [SerializeField] private GameObject leftArrow;
    [SerializeField] private GameObject rightArrow;

    /// <summary>
    /// Outfits the picker cycles through for currentChamp: the champ's default skin plus skins the
    /// user owns, kept in the champ's SkinsList order and rebuilt by ChangeChamp.
    /// </summary>
    private List<Skin> skinsList;

    private Game game;

    private Champ currentChamp;
    private Skin currentSkin;
    /// <summary>
    /// Index into skinsList. UpdateUI re-reads currentSkin from it, so the two can't drift apart
    /// after a redraw.
    /// </summary>
    private int skinIndex;

    [SerializeField] private Carousel skinCarousel;

    private List<UIChamp> champList = new List<UIChamp>();

    /// <summary>
    /// Power index whose detail dialog is open, or -1 when it is closed.
    /// </summary>
    private int dialogNumber = -1;

    public void Show(Game _game)
    {
        game = _game;


        // ChangeChamp runs first so skinsList and currentSkin exist before CreateAllUI ends in
        // UpdateUI. If the champ is already current, ChangeChamp returns early and the earlier
        // skin list is kept.
        ChangeChamp(game.LocalPlayer.Skin.Champ);
        CreateAllUI();
        CloseDialog();
    }

    public void OnStart()
    {
        // There are three outcomes. If the champ is Owned or OwnedD and the skin is its default or
        // owned, play goes ahead. If the champ is not owned, a popup appears whose wording depends
        // on skin ownership. Otherwise the champ is owned but the outfit is not.
        OwnedStatus champOwnedStatus = GameManager.Instance.userData.User.GetOwnedStatus(currentChamp);

        if ((champOwnedStatus == OwnedStatus.Owned || champOwnedStatus == OwnedStatus.OwnedD) &&
            (currentSkin.Champ.DefaultSkin == currentSkin || GameManager.Instance.userData.User.GetOwnedStatus(currentSkin) == OwnedStatus.Owned))
        {
            User user = GameManager.Instance.userData.User;
            // Runs once the right skin is equipped. It writes the skin into the game, marks the
            // champ recent for sorting, closes, and refreshes the level select popup if it is
            // open.
            Action successCallback = () =>
            {
                UpdateGame();
                GameManager.Instance.userData.User.MarkChampRecentlySelected(currentSkin.Champ);
                Close();

                GameObject activePopup = UIManager.Instance.GetActivePopup(MenuPopups.CampaignLevelSelectPopup);
                if (activePopup != null)
                {
                    activePopup.GetComponent<CampaignLevelPopup>().UpdateHeroUI();
                }
            };
            // Equipping goes through a confirmation popup whose cancel action is empty, so
            // declining never reaches successCallback and the popup stays open.
            if (user.GetEquippedSkin(currentChamp) != currentSkin)
            {
                DoEquipSkin(successCallback);
            }
            else
            {
                successCallback();
            }
        }
        else if (champOwnedStatus != OwnedStatus.Owned && champOwnedStatus != OwnedStatus.OwnedD)
        {
            if (GameManager.Instance.userData.User.GetOwnedStatus(currentSkin) == OwnedStatus.Owned)
            {
                UIManager.Instance.OpenInformationPopup("Champ unowned!", "You own this outfit, but you don't own the champ.");
            }
            else
            {
                UIManager.Instance.OpenInformationPopup("Champ unowned!", "You don't own the champ!");
            }
        }
        else
        {
            UIManager.Instance.OpenInformationPopup("Outfit unowned!", "You don't own this outfit!");
        }

    }

    public void OnCancel()
    {
        Close();
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }
    /// <summary>
    /// Comparison for List.Sort. Champs are grouped by OwnedStatus enum order. Owned champs are
    /// ordered by recent selection and then by name, and the rest by name only. Names compare
    /// ordinally, so "Zed" sorts before "ash" because upper-case letters have lower code points.
    /// </summary>
    private int sortHelper(Champ a, Champ b)
    {
        User user = GameManager.Instance.userData.User;
        OwnedStatus aOwnedStatus = user.GetOwnedStatus(a);
        OwnedStatus bOwnedStatus = user.GetOwnedStatus(b);
        if (aOwnedStatus != bOwnedStatus)
        {
            return aOwnedStatus.CompareTo(bOwnedStatus);
        }
        else if (aOwnedStatus == OwnedStatus.Owned)
        {
            int recentCompare = user.CompareRecentlySelectedIndex(a, b);
            if (recentCompare != 0)
            {
                return recentCompare;
            }

            return String.Compare(a.champName, b.champName, StringComparison.Ordinal);
        }
        else
        {
            return String.Compare(a.champName, b.champName, StringComparison.Ordinal);
        }
    }

    private void CreateAllUI()
    {
        CreateHeaderUI();

        // Remove all the old champ objects
        foreach (UIChamp champ in champList)
        {
            // Old cells are destroyed before rebuilding, so repeated Show calls don't stack
            // duplicate cells.
            Destroy(champ.gameObject);
        }
        champList.Clear();

        // Create the new ui champ objects
        List<Champ> applicableChamps = ChampManager.Instance.ActiveChamps();
        User user = GameManager.Instance.userData.User;
        applicableChamps.Sort(sortHelper);
        for (int i = 0; i < applicableChamps.Count; ++i)
        {
            OwnedStatus champOwnedStatus = user.GetOwnedStatus(applicableChamps[i]);
            // Unowned champs with no PrimaryOffer get no cell. Other statuses are listed even
            // without an offer.
            if (champOwnedStatus == OwnedStatus.UnOwned && applicableChamps[i].PrimaryOffer == null)
            {
                continue;
            }

            UIChamp uiChamp = Instantiate<UIChamp>(uiChampPrefab);
            uiChamp.Init(applicableChamps[i], this, applicableChamps[i].PrimaryOffer, GameManager.Instance.userData.User);

            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the container.
            uiChamp.gameObject.transform.SetParent(champContainer.transform, false);

            champList.Add(uiChamp);
        }

        UpdateUI();
    }

    private void CreateHeaderUI()
    {
        Player p1 = game.LocalPlayer;
        Player p2 = game.RemotePlayer;

        p1NameText.text = p1.Name;
        p2NameText.text = p2.Name;

        localProfileLetter.text = UIUtils.GetInitialLetter(p1.Name).ToUpper();

        User user = GameManager.Instance.userData.User;
        // The profile sprite is fetched only when a URL is set; otherwise localProfileIcon keeps
        // whatever sprite it already had.
        if (!String.IsNullOrEmpty(user.ProfileURL))
        {
            AssetManager.Instance.GetProfileSprite(user.ProfileURL, user.ProfileCacheKey, localProfileIcon, null);
        }
    }

    /// <summary>
    /// Wraps the index both ways. With 3 skins, -1 gives (−1+3)%3 = 2 and 3 gives 6%3 = 0. This
    /// needs a non-empty skinsList and offsets no further than one Count below zero.
    /// </summary>
    public void ChangeSkin(Champ champ, int _skinIndex)
    {
        List<Skin> skins = skinsList;
        skinIndex = (_skinIndex + skins.Count) % skins.Count;
        currentSkin = skins[skinIndex];

        UpdateUI();
    }

    public void ChangeChamp(Champ champ)
    {
        // The dialog is closed even when the same champ is tapped again.
        CloseDialog();

        if (currentChamp == champ)
        {
            return;
        }

        User user = GameManager.Instance.userData.User;

        currentChamp = champ;

        skinsList = new List<Skin>();

        foreach (Skin skin in currentChamp.SkinsList)
        {
            if (skin.Champ.DefaultSkin == skin || user.GetOwnedStatus(skin) == OwnedStatus.Owned)
            {
                skinsList.Add(skin);
            }
        }

        skinIndex = 0;
        // The equipped skin's position becomes the start index. If it isn't in the list, the index
        // stays 0, the first kept skin.
        for (int i = 0; i < skinsList.Count; ++i)
        {
            if (skinsList[i] == user.GetEquippedSkin(champ))
            {
                skinIndex = i;
            }
        }

        currentSkin = skinsList[skinIndex];
        ChangeSkin(currentChamp, skinIndex);


        List<Sprite> skinSprites = new List<Sprite>();
        foreach (Skin skin in skinsList)
        {
            skinSprites.Add(skin.Image);
        }
        // The carousel gets a factory that builds each cell from skinsList[index], plus a callback
        // that selects the swiped-to skin and plays the scroll sound.
        skinCarousel.Init((CarouselCell baseCell, int index) =>
        {
            ChampCarouselCell cell = Instantiate(baseCell) as ChampCarouselCell;
            cell.Init(skinsList[index]);
            return cell;
        }, skinSprites.Count,
        (int ci) =>
        {
            ChangeSkin(currentChamp, ci);
            SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ScrollThroughChampsList);
        });
        skinCarousel.SetSnapToIndices();
        // Snapping to skinIndex makes the carousel open on the equipped outfit.
        skinCarousel.SnapToIndex(skinIndex);
        UpdateUI();
    }

    private void UpdateGame()
    {
        game.LocalPlayer.SetSkin(currentSkin);
        UpdateUI();
    }

    private void UpdateUI()
    {
        User user = GameManager.Instance.userData.User;
        foreach (UIChamp uiChamp in champList)
        {
            if (uiChamp.champRef == currentChamp)
            {
                uiChamp.SelectChamp();
            }
            else
            {
                uiChamp.DeselectChamp();
            }

            // Every cell, not just the selected one, redraws with its champ's currently equipped
            // skin, so an equip shows across the list.
            uiChamp.UpdateSpriteToEquippedSkin();
        }

        // Arrows appear only when there is another skin to move to.
        leftArrow.SetActive(skinsList.Count > 1);
        rightArrow.SetActive(skinsList.Count > 1);

        currentSkin = skinsList[skinIndex];

        // Update the name text label
        ChampDescriptionText.text = currentChamp.DescriptionText;

        tileLetter.text = currentChamp.TileLetter;

        ChampNameText.text = currentChamp.champName.ToUpper();
        if (currentSkin.Champ.DefaultSkin == currentSkin)
        {
            // The default skin shows no outfit name, only the champ name.
            SkinNameText.text = string.Empty;
        }
        else
        {
            SkinNameText.text = currentSkin.Name.ToUpper();
        }
        ChampPower power;

        Sprite tileSprite = currentSkin.TileSet.UITileImage.Sprite;
        power = currentChamp.GetPower(0);
        Power1.SetActive(power != null);
        if (power != null)
        {
            Power1Image.sprite = power.ShopIcon;
            int power1Count = power.Charges;
            // A negative Charges value shows the infinity marker instead of a number. For example,
            // -1 hides the count and shows infinity, while 2 shows "2".
            Power1Count.gameObject.SetActive(power1Count >= 0);
            Power1Infinity.SetActive(power1Count < 0);
            Power1Count.text = power1Count.ToString();
        }

        power = currentChamp.GetPower(1);
        Power2.SetActive(power != null);
        if (power != null)
        {
            Power2Image.sprite = power.ShopIcon;
            int power2Count = power.Charges;
            Power2Count.gameObject.SetActive(power2Count >= 0);
            Power2Infinity.SetActive(power2Count < 0);
            Power2Count.text = power2Count.ToString();
        }


        // Update the information whether or not the user owns the chap
        bool isChampFree = ChampRotationManager.Instance.GetFreeChamps().Contains(currentChamp);
        // Only Owned counts here; OwnedD champs fall into the not-owned branches below.
        bool isChampOwned = user.GetOwnedStatus(currentChamp) == OwnedStatus.Owned;
        bool isSkinOwned = user.GetOwnedStatus(currentSkin) == OwnedStatus.Owned;

        // Turn the buttons off
        outfitBox.SetActive(false);
        ownedSkinState.SetActive(false);
        equipSkinState.SetActive(false);
        equippedSkinState.SetActive(false);
        buyChampState.SetActive(false);

        tileIcon.sprite = tileSprite;

        Shadow[] shadows = tileLetter.GetComponents<Shadow>();
        foreach (Shadow sh in shadows)
        {
            sh.effectColor = currentSkin.TileSet.UIStrokeColor;
        }

        ShopOffer offer = null;
        if (!isChampOwned)
        {
            offer = currentChamp.PrimaryOffer;
        }

        // The panel state is chosen here. An owned or free champ with a wearable skin shows
        // equipped or equip. An unowned champ with an owned skin shows ownedSkinState. Otherwise
        // the buy state appears when an offer exists. All states were switched off above, so
        // exactly one or none is visible.
        if (isChampOwned || isChampFree)
        {
            if (isSkinOwned || (currentSkin.Champ.DefaultSkin == currentSkin))
            {
                if (currentSkin == user.GetEquippedSkin(currentChamp))
                {
                    equippedSkinState.SetActive(true);
                    outfitBox.SetActive(true);
                }
                else
                {
                    equipSkinState.SetActive(true);
                    outfitBox.SetActive(true);
                }
            }
        }
        else if (isSkinOwned)
        {
            ownedSkinState.SetActive(true);
            outfitBox.SetActive(true);
        }
        else if (!isChampFree && offer != null)
        {
            buyChampState.SetActive(true);

            List<Tuple<Item, int>> itemsDisplay = offer.Prices.GetItemsDisplay();
            // The price is filled only when the offer shows exactly one item. Otherwise the icon
            // and text keep their earlier values.
            if (itemsDisplay.Count == 1)
            {
                buySkinPriceIcon.sprite = itemsDisplay[0].Item1.ShopIcon;
                buySkinPriceText.text = itemsDisplay[0].Item2.ToString();
            }
        }

        // Play is enabled unless the champ or the skin is UnOwned, so the OwnedD and other
        // non-UnOwned statuses count as playable here.
        bool canPlay = GameManager.Instance.userData.User.GetOwnedStatus(currentChamp) != OwnedStatus.UnOwned
            && GameManager.Instance.userData.User.GetOwnedStatus(currentSkin) != OwnedStatus.UnOwned;

        playButton.gameObject.SetActive(canPlay);
        playButtonDisabled.gameObject.SetActive(!canPlay);
        if (canPlay)
        {
            heroBookContainer.sprite = ownedBookSprite;
        }
        else
        {
            heroBookContainer.sprite = unownedBookSprite;
        }

        // Update profiles
        Player remotePlayer = game.RemotePlayer;
        // The unknown-champ icon is used only when one is assigned; otherwise the skin image is
        // shown even for the unknown champ.
        if (unknownChampIcon != null && currentChamp == ChampManager.Instance.UnknownChamp)
        {
            p1ChampImage.sprite = unknownChampIcon;
        }
        else
        {
            p1ChampImage.sprite = currentSkin.Image;
        }

        if (unknownChampIcon != null && remotePlayer.Skin.Champ == ChampManager.Instance.UnknownChamp)
        {
            p2ChampImage.sprite = unknownChampIcon;
        }
        else
        {
            p2ChampImage.sprite = remotePlayer.AIPlayer.ProfileIconSprite;
        }
    }

    public void SelectRightSkin()
    {
        CloseDialog();
        // Going past the last skin wraps to the first through ChangeSkin.
        ChangeSkin(currentChamp, skinIndex + 1);

        UpdateUI();
    }

    public void SelectleftSkin()
    {
        CloseDialog();
        ChangeSkin(currentChamp, skinIndex - 1);

        UpdateUI();
    }

    public void BuyChamp()
    {
        CloseDialog();

        User user = GameManager.Instance.userData.User;
        if (user == null)
        {
            throw new System.Exception("No user set in buyItem!");
        }

        ShopOffer offer;
        // When the champ is already owned, the current skin's offer is bought instead of the
        // champ's.
        if (user.GetOwnedStatus(currentChamp) == OwnedStatus.Owned)
        {
            offer = currentSkin.PrimaryOffer;
        }
        else
        {
            offer = currentChamp.PrimaryOffer;
        }

        // One unit of the offer's items is exchanged for one unit of its prices. The callback gets
        // whether the purchase went through, and the offer id and screen name are passed along.
        user.BuyItemGroupWithItemGroup(offer.Items, 1, offer.Prices, 1, didBuy =>
        {
            if (didBuy)
            {
                ObjectiveEvents.RegisterBuyShopItemEvent(offer);
                AnalyticsManager.Instance.TrackShopOfferBought(user, offer);
                // The user is saved with an empty completion, so the popup and redraw don't wait
                // for the save.
                GameManager.Instance.saveStateManager.UpdateUser(user, () => { });

                UIManager.Instance.OpenInformationPopup("Success", "Thank you for your purchase!");
                UpdateUI();
            }
        }, offer.ShopOfferId, "ChampSelectScreen");
    }

    public void CloseDetailDialog()
    {
        CloseDialog();
    }

    public void OnEquipSkinTapped()
    {
        DoEquipSkin(null);
    }

    /// <summary>
    /// successCallback may be null, as from OnEquipSkinTapped, and then only the equip and redraw
    /// happen.
    /// </summary>
    public void DoEquipSkin(Action successCallback)
    {
        User user = GameManager.Instance.userData.User;
        UIManager.Instance.OpenConfirmationPopup("Equip Outfit?", "Equipping outfit will affect all active games", () =>
         {
             user.EquipSkin(currentSkin);
             UpdateUI();

             if (successCallback != null)
             {
                 successCallback();
             }
         }, () => { });
    }

    // This returns whether or not we closed a dialog
    // We need to know this so that we don't ignore any other taps
    private bool CloseDialog()
    {
        // The dialog object is always hidden, even when dialogNumber already says none is open.
        detailDialog.SetActive(false);

        if (dialogNumber < 0)
        {
            return false;
        }

        dialogNumber = -1;
        return true;
    }

    public void ShowDialog(int powerNumber)
    {
        // Tapping the same power a second time toggles its dialog closed.
        if (dialogNumber == powerNumber)
        {
            CloseDialog();
            return;
        }

        ChampPower power = currentChamp.GetPower(powerNumber);
        detailPowerName.text = power.powerName;

        detailDialog.SetActive(true);
        dialogNumber = powerNumber;

        // Update the dialogue box to match to match up with the power
        var iconPosition = powerNumber == 0 ? Power1Image.transform.position.x : Power2Image.transform.position.x;
        detailDialog.transform.position = new Vector3(iconPosition, detailDialog.transform.position.y, detailDialog.transform.position.z);
        detailPowerDescription.text = power.Description;

        int useCount = power.Charges;
        // The suffix is plural unless the count is 1, so 1 gives "1 use per game" and 3 gives "3
        // uses per game".
        string useString = useCount + " use" + (useCount != 1 ? "s" : "") + " per game";
        detailUsesDescription.text = useString;
    }
}
