/*
 * Drives the champ-selection lobby shown before a match. It lists the selectable champs, lets the
 * player scroll a champ's outfits in a carousel, shows the champ's powers, and only allows
 * starting once ownership checks pass. ChangeChamp rebuilds the skin list and carousel for a
 * champ, ChangeSkin moves the selected index, and UpdateUI redraws every panel from the shared
 * fields currentChamp, skinsList and skinIndex, so all three must be set before UpdateUI runs. The
 * game being set up is gameRef when one was passed to Show, otherwise the user's pending game.
 * OnStart writes the chosen skin into that game and hands it to GameStarter, first asking the
 * player to equip the outfit if it is not already equipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;

public class LobbyPage : MenuPage
{
    [SerializeField] private UIChamp uiChampPrefab;
    [SerializeField] private GameObject champContainer;
    [SerializeField] private Text p1NameText;
    [SerializeField] private Text p2NameText;
    [SerializeField] private Image p1ChampImage;
    [SerializeField] private Image p2ChampImage;
    [SerializeField] private GameObject FreeRotationBanner;
    [SerializeField] private Text ChampNameText;
    [SerializeField] private Text SkinNameText;
    [SerializeField] private Text ChampDescriptionText;
    [SerializeField] private GameObject Power1;
    [SerializeField] private GameObject Power2;
    [SerializeField] private GameObject Power3;
    [SerializeField] private Image Power1Image;
    [SerializeField] private Text Power1Count;
    [SerializeField] private GameObject Power1Infinity;
    [SerializeField] private Image Power2Image;
    [SerializeField] private Text Power2Count;
    [SerializeField] private GameObject Power2Infinity;
    [SerializeField] private Image Power3Image;
    [SerializeField] private Text Power3Count;
    [SerializeField] private GameObject Power3Infinity;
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
    [SerializeField] private Image remoteProfileIcon;
    [SerializeField] private Text remoteProfileLetter;
    [SerializeField] private Image heroBookContainer;
    [SerializeField] private Sprite ownedBookSprite;
    [SerializeField] private Sprite unownedBookSprite;
    [SerializeField] private Sprite unknownChampIcon;
    [SerializeField] private GameObject leftArrow;
    [SerializeField] private GameObject rightArrow;

    /// <summary>
    /// Outfits offered for currentChamp: its default skin plus the skins the user owns, in the
    /// champ's own order. Both skinIndex and the carousel cells index into this list.
    /// </summary>
    private List<Skin> skinsList;
    /// <summary>
    /// Champ cells currently parented under champContainer; CreateAllUI destroys and rebuilds them
    /// on every Show.
    /// </summary>
    private List<UIChamp> champList = new List<UIChamp>();
    /// <summary>
    /// Game passed to Show(LocalGame); null means the user's pending game is being set up. Hide
    /// clears it.
    /// </summary>
    private LocalGame gameRef;

    /// <summary>
    /// Index of the power whose detail dialog is open, or -1 when none is open.
    /// </summary>
    private int dialogNumber = -1;

    Champ currentChamp;
    Skin currentSkin;

    /// <summary>
    /// Position of currentSkin within the filtered skinsList, not within the champ's full skin
    /// list.
    /// </summary>
    int skinIndex = 0;
    bool isPassAndPlay = false;

    [SerializeField] private Carousel skinCarousel;

    public override void Show()
    {
        UIManager.CloseSpinner();
        // Kept in a local because Hide, reached through base.Show, nulls gameRef; restoring it
        // afterwards keeps the game that was passed to Show(LocalGame).
        LocalGame game = gameRef;
        base.Show(); // hides the page shown before, this one too when it shows again
        gameRef = game;
        // Forces ChangeChamp past its same-champ early return, so the skin list and the carousel
        // that Hide cleaned up are rebuilt even for the champ that was already selected.
        currentChamp = null;
        if (GameManager.Instance.userData.User.LastBoughtChamp != null)
        {
            ChangeChamp(GameManager.Instance.userData.User.LastBoughtChamp);
        }
        else
        {
            // Falls back to the first champ in the same order the strip uses, which needs at least
            // one active champ.
            var champs = ChampManager.Instance.ActiveChamps();
            champs.Sort(sortHelper);
            ChangeChamp(champs[0]);
        }
        // Runs after ChangeChamp so that UpdateUI can highlight the newly created cells against
        // currentChamp.
        CreateAllUI();
        CloseDialog();
    }

    public void Show(LocalGame _game)
    {
        gameRef = _game;
        Show();
    }

    public override void Hide()
    {
        base.Hide();
        gameRef = null;
        skinCarousel.CleanUp();
    }

    /// <summary>
    /// Starts the match only when the champ is Owned or Rented and the outfit is the champ's
    /// default or an owned one. Otherwise a popup tells the player whether the champ or the outfit
    /// is missing.
    /// </summary>
    public void OnStart()
    {
        OwnedStatus champStatus = GameManager.Instance.userData.User.GetOwnedStatus(currentChamp);

        if (champStatus == OwnedStatus.Owned || champStatus == OwnedStatus.Rented)
        {
            if (currentSkin.Champ.DefaultSkin == currentSkin || GameManager.Instance.userData.User.GetOwnedStatus(currentSkin) == OwnedStatus.Owned)
            {
                Action startTheGame = delegate ()
                {
                    // Copies currentSkin onto the game's local player before the game is handed
                    // on.
                    UpdateGame();
                    GameManager.Instance.userData.User.MarkChampRecentlySelected(currentSkin.Champ);

                    // Without a LocalGame the pending game is started instead; the two error
                    // popups differ only in their bracketed number.
                    if (gameRef == null)
                    {
                        //Starting a pending game
                        GameStarter.Instance.StartPendingGame(null, delegate ()
                        {
                            UIManager.Instance.OpenInformationPopup("Error", "There was an error (3) creating your game. Please try again.", true);
                        });
                    }
                    else
                    {
                        GameStarter.Instance.StartGame(gameRef, null,
                            delegate ()
                            {
                                UIManager.Instance.OpenInformationPopup("Error", "There was an error (4) creating your game. Please try again.", true);
                            });
                    }
                };

                var userDetail = GameManager.Instance.userData.User;

                // If the chosen outfit differs from the equipped one, the game starts only after
                // the player accepts the equip popup; declining leaves the game unstarted.
                if (userDetail.GetEquippedSkin(currentChamp) != currentSkin)
                {
                    DoEquipSkin(delegate () {
                        startTheGame();
                    });
                }
                else
                {
                    startTheGame();
                }
            }
            else
            {
                UIManager.Instance.OpenInformationPopup("Outfit unowned!", "You don't own this outfit!", false);
            }
        }
        else
        {
            if (GameManager.Instance.userData.User.GetOwnedStatus(currentSkin) == OwnedStatus.Owned)
            {
                UIManager.Instance.OpenInformationPopup("Champ unowned!", "You own this outfit, but you don't own the champ.", false);
            }
            else
            {
                UIManager.Instance.OpenInformationPopup("Champ unowned!", "You don't own the champ!", false);
            }
        }
    }

    /// <summary>
    /// Discards the pending game and returns to the main page without starting anything.
    /// </summary>
    public void OnCancel()
    {
        GameManager.Instance.userData.SetPendingGameToNull();
        UIManager.Instance.ShowPage(MenuPages.MainPage, false);
    }

    #region Setup
    /// <summary>
    /// Comparison for List.Sort. It orders first by OwnedStatus enum value, then, among Owned
    /// champs only, by the user's recently-selected ranking, then by champName ordinal. Ordinal
    /// comparison follows character codes, so "Zed" sorts before "ash" because upper-case letters
    /// precede lower-case ones.
    /// </summary>
    private int sortHelper(Champ a, Champ b)
    {
        User playerDetail = GameManager.Instance.userData.User;

        OwnedStatus ownerA = playerDetail.GetOwnedStatus(a);
        OwnedStatus ownerB = playerDetail.GetOwnedStatus(b);
        if (ownerA != ownerB)
            return ownerA.CompareTo(ownerB);
        if (ownerA == OwnedStatus.Owned)
        {
            int result = playerDetail.CompareRecentlySelectedIndex(a, b);
            if (result != 0)
                return result;

            return string.Compare(a.champName, b.champName, StringComparison.Ordinal);
        }

        return string.Compare(a.champName, b.champName, StringComparison.Ordinal);
    }

    /// <summary>
    /// Rebuilds the champ strip from scratch. Old cells are destroyed, the active champs are sorted
    /// with sortHelper, and a UIChamp is created for each champ the user does not hold as UnOwned
    /// or that has a PrimaryOffer to buy it with.
    /// </summary>
    private void CreateAllUI()
    {
        CreateHeaderUI();

        foreach (var uiChamp in champList)
        {
            Destroy(uiChamp.gameObject);
        }
        champList.Clear();

        var champs = ChampManager.Instance.ActiveChamps();
        isPassAndPlay = GetGame().IsPassAndPlay;

        var playerDetail = GameManager.Instance.userData.User;

        champs.Sort(sortHelper);
        for (int i = 0; i < champs.Count; i++)
        {
            OwnedStatus status = playerDetail.GetOwnedStatus(champs[i]);

            //Skip champs we don't own and can't buy
            if (status == OwnedStatus.UnOwned && champs[i].PrimaryOffer == null)
                continue;

            var champ = Instantiate(uiChampPrefab);
            champ.Init(champs[i], this, champs[i].PrimaryOffer, GameManager.Instance.userData.User);
            // Passing false keeps the prefab's local layout values relative to the container
            // rather than preserving its world position.
            champ.gameObject.transform.SetParent(champContainer.transform, false);
            champList.Add(champ);
        }

        // Applies the selection highlight and equipped-skin sprites to the cells that were just
        // created.
        UpdateUI();
    }

    /// <summary>
    /// Fills both players' names and upper-case initials from the current game. A profile picture
    /// is requested only when a profile URL is known; otherwise that icon is left as it was.
    /// </summary>
    private void CreateHeaderUI()
    {
        Game game = GetGame();

        Player p1 = game.LocalPlayer;
        Player p2 = game.RemotePlayer;

        p1NameText.text = p1.Name;
        p2NameText.text = p2.Name;

        remoteProfileLetter.text = UIUtils.GetInitialLetter(p2.Name).ToUpper();
        localProfileLetter.text = UIUtils.GetInitialLetter(p1.Name).ToUpper();

        User localPlayer = GameManager.Instance.userData.User;

        // The remote user's summary may be absent, in which case no remote picture is requested.
        UserSummary remoteUserDetail = GameManager.Instance.userData.GetUserSummary(p2.UserId);
        if (remoteUserDetail != null && !string.IsNullOrEmpty(remoteUserDetail.ProfileURL))
            AssetManager.Instance.GetProfileSprite(remoteUserDetail.ProfileURL, remoteUserDetail.ProfileCacheKey, remoteProfileIcon, null);

        if (!string.IsNullOrEmpty(localPlayer.ProfileURL))
            AssetManager.Instance.GetProfileSprite(localPlayer.ProfileURL, localPlayer.ProfileCacheKey, localProfileIcon, null);
    }


    /// <summary>
    /// Selects a skin by index, wrapping around the ends. For the current champ it indexes the
    /// filtered skinsList, and for any other champ the champ's full SkinsList. With 3 skins, index
    /// -1 becomes (-1+3)%3 = 2 and index 3 becomes (3+3)%3 = 0. The formula wraps correctly for
    /// indices from -Count upward, which covers the one-step moves from the arrows and the
    /// carousel.
    /// </summary>
    public void ChangeSkin(Champ champ, int _skinIndex)
    {
        List<Skin> skins = champ == currentChamp ? skinsList : champ.SkinsList;
        skinIndex = (_skinIndex + skins.Count) % skins.Count;
        currentSkin = skins[skinIndex];
        UpdateUI();
    }

    public void ChangeChamp(Champ champ)
    {
        // The dialog is closed even when the same champ is tapped again, and that is the only
        // effect in that case.
        CloseDialog();

        if (currentChamp == champ)
            return;

        var playerDetail = GameManager.Instance.userData.User;

        currentChamp = champ;

        skinsList = new List<Skin>();

        //Only show the default skin and owned skins:
        foreach(Skin skin in currentChamp.SkinsList)
        {
            if (skin.Champ.DefaultSkin == skin || playerDetail.GetOwnedStatus(skin) == OwnedStatus.Owned)
            {
                skinsList.Add(skin);
            }
        }

        // Starts on the first listed skin and moves to the equipped skin when that skin is among
        // the listed ones; an equipped skin that is not listed leaves index 0.
        skinIndex = 0;
        for (int i = 0; i < skinsList.Count; i++)
        {
            if (skinsList[i] == playerDetail.GetEquippedSkin(champ))
                skinIndex = i;
        }

        // skinsList must not be empty here.
        currentSkin = skinsList[skinIndex];
        ChangeSkin(currentChamp, skinIndex);
        List<Sprite> images = new List<Sprite>();

        foreach (Skin s in skinsList)
        {
            images.Add(s.Image);
        }

        // The cell factory reads skinsList when each cell is built, so the cells match the list
        // built above. The change callback routes carousel scrolling through ChangeSkin using the
        // same indices.
        skinCarousel.Init(
                (CarouselCell baseCell, int index) =>
                {
                    ChampCarouselCell newCell = Instantiate(baseCell) as ChampCarouselCell;
                    newCell.Init(skinsList[index]);
                    return newCell;
                },
                images.Count,
                (int ci) => // On change callback
                {
                    ChangeSkin(currentChamp, ci);

                    SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ScrollThroughChampsList);
                }
            );
        // Snapping to skinIndex makes the carousel open on the equipped outfit rather than on the
        // first cell.
        skinCarousel.SetSnapToIndices();
        skinCarousel.SnapToIndex(skinIndex);
        UpdateUI();
    }

    /// <summary>
    /// Shared by the header, UI and start code: returns gameRef's game when gameRef is set,
    /// otherwise the user's pending game.
    /// </summary>
    private Game GetGame()
    {
        if (gameRef == null)
            return GameManager.Instance.userData.pendingGame;

        return gameRef.gameDetail;
    }

    private void UpdateGame()
    {
        GetGame().LocalPlayer.SetSkin(currentSkin);

        UpdateUI();
    }

    #endregion

    #region UI

    /// <summary>
    /// Redraws everything from currentChamp, skinsList and skinIndex. All three must already be
    /// set, which ChangeChamp does before its first call to this method.
    /// </summary>
    private void UpdateUI()
    {
        var playerDetail = GameManager.Instance.userData.User;
        foreach (var champ in champList)
        {
            if (champ.champRef == currentChamp)
                champ.SelectChamp();
            else
                champ.DeselectChamp();
            champ.UpdateSpriteToEquippedSkin();
        }

        // The arrows are hidden when the champ has only one listed outfit, because stepping would
        // wrap straight back to it.
        leftArrow.SetActive(skinsList.Count > 1);
        rightArrow.SetActive(skinsList.Count > 1);


        // currentSkin is derived again here, so skinIndex is what decides which outfit is shown.
        currentSkin = skinsList[skinIndex];
        ChampDescriptionText.text = currentChamp.DescriptionText;
        tileLetter.text = currentChamp.TileLetter;

        ChampNameText.text = currentChamp.champName.ToUpper();
        // The default skin shows no outfit name.
        if (currentSkin.Champ.DefaultSkin == currentSkin)
            SkinNameText.text = string.Empty;
        else
            SkinNameText.text = currentSkin.Name.ToUpper();

        int charges = 0;
        ChampPower power;
        Sprite _tileSprite = currentSkin.TileSet.UITileImage.Sprite;

        //Power 1
        power = currentChamp.GetPower(0);
        // Each of the three power slots is hidden when the champ has no power at that index. A
        // negative Charges value shows the infinity marker instead of the count: Charges -1 hides
        // the count and shows infinity, while Charges 0 shows "0".
        Power1.SetActive(power != null);
        if (power != null)
        {
            Power1Image.sprite = power.ShopIcon;

            charges = power.Charges;
            Power1Count.gameObject.SetActive(charges >= 0);
            Power1Infinity.SetActive(charges < 0);

            Power1Count.text = charges.ToString();
        }

        // Power 2
        power = currentChamp.GetPower(1);
        Power2.SetActive(power != null);
        if (power != null)
        {
            Power2Image.sprite = power.ShopIcon;

            charges = power.Charges;
            Power2Count.gameObject.SetActive(charges >= 0);
            Power2Infinity.SetActive(charges < 0);

            Power2Count.text = charges.ToString();
        }

        // Power 3
        power = currentChamp.GetPower(2);
        Power3.SetActive(power != null);
        if (power != null)
        {
            Power3Image.sprite = power.ShopIcon;

            charges = power.Charges;
            Power3Count.gameObject.SetActive(charges >= 0);
            Power3Infinity.SetActive(charges < 0);

            Power3Count.text = charges.ToString();
        }

        bool freeRotationStatus = ChampRotationManager.Instance.GetFreeChamps().Contains(currentChamp);
        bool champOwned = playerDetail.GetOwnedStatus(currentChamp) == OwnedStatus.Owned;
        bool skinOwned = playerDetail.GetOwnedStatus(currentSkin) == OwnedStatus.Owned;

        // All outfit and purchase indicators are switched off first; at most one of them is turned
        // back on below.
        outfitBox.SetActive(false);
        ownedSkinState.SetActive(false);
        equipSkinState.SetActive(false);
        equippedSkinState.SetActive(false);
        buyChampState.SetActive(false);
        tileIcon.sprite = _tileSprite;

        // Every Shadow on the tile letter takes the skin's tile-set stroke colour.
        Shadow[] shadowColors = tileLetter.GetComponents<Shadow>();
        foreach (var shadow in shadowColors)
        {
            shadow.effectColor = currentSkin.TileSet.UIStrokeColor;
        }

        ShopOffer offer = null;
        // An offer is looked up only for a champ the user does not hold as Owned.
        if (!champOwned)
        {
            offer = currentChamp.PrimaryOffer;
        }

        // A champ that is owned or in free rotation shows the equip or equipped state for a usable
        // outfit; an unowned outfit of such a champ shows nothing.
        if (champOwned || freeRotationStatus)
        {
            if (skinOwned || currentSkin.Champ.DefaultSkin == currentSkin)
            {
                if (currentSkin == playerDetail.GetEquippedSkin(currentChamp))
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
            else
            {
                //Don't show an indicator on an unowned free rotation champ
            }
        }
        else if (skinOwned)
        {
            // Reached when the champ is neither owned nor in free rotation but the outfit is
            // owned, so only the owned-outfit indicator shows.
            ownedSkinState.SetActive(true);
            outfitBox.SetActive(true);
        }
        else if (!freeRotationStatus && offer != null)
        {
            // The price icon and amount are written only when the offer's price has exactly one
            // item; with several items, the fields keep what they showed before.
            buyChampState.SetActive(true);
            List<Tuple<Item, int>> items = offer.Prices.GetItemsDisplay();
            if (items.Count == 1)
            {
                buySkinPriceIcon.sprite = items[0].Item1.ShopIcon;
                buySkinPriceText.text = items[0].Item2.ToString();
            }
        }

        // The free-rotation banner is shown only for champs the user does not own.
        FreeRotationBanner.gameObject.SetActive(!champOwned && freeRotationStatus);

        // Play is allowed for any champ and outfit that are not UnOwned, so Rented counts here,
        // unlike the Owned check used for the indicators above.
        bool isChampOwned = GameManager.Instance.userData.User.GetOwnedStatus(currentChamp) != OwnedStatus.UnOwned &&
                            GameManager.Instance.userData.User.GetOwnedStatus(currentSkin) != OwnedStatus.UnOwned;

        playButton.gameObject.SetActive(isChampOwned);
        playButtonDisabled.gameObject.SetActive(!isChampOwned);
        if (isChampOwned)
        {
            heroBookContainer.sprite = ownedBookSprite;
        } else
        {
            heroBookContainer.sprite = unownedBookSprite;
        }

        //If the local player is the Unknown Champ, or the remote player is an Unknown champ show the UnknownChamp portrait instead
        Game game = GetGame();
        Player remotePlayer = game.RemotePlayer;

        // The unknown-champ portrait is used only when that sprite is assigned; otherwise the skin
        // image is shown even for the unknown champ.
        if (unknownChampIcon != null && currentChamp == ChampManager.Instance.UnknownChamp)
            p1ChampImage.sprite = unknownChampIcon;
        else
            p1ChampImage.sprite = currentSkin.Image;

        if (unknownChampIcon != null && remotePlayer.Skin.Champ == ChampManager.Instance.UnknownChamp)
            p2ChampImage.sprite = unknownChampIcon;
        else
            p2ChampImage.sprite = remotePlayer.Skin.Image;
    }

    /// <summary>
    /// The arrow handlers each step one outfit, wrapping around through ChangeSkin.
    /// </summary>
    public void SelectRightSkin()
    {
        CloseDialog();
        ChangeSkin(currentChamp, skinIndex + 1);
        UpdateUI();
    }

    public void SelectleftSkin()
    {
        CloseDialog();
        ChangeSkin(currentChamp, skinIndex - 1);
        UpdateUI();
    }

    /// <summary>
    /// Buys the champ's PrimaryOffer when the champ is not Owned, otherwise the current outfit's
    /// PrimaryOffer. Quantity 1 of the offer's items is exchanged for quantity 1 of its prices.
    /// Only a successful purchase records the objective and analytics event, saves the user, shows
    /// the thank-you popup and redraws the page.
    /// </summary>
    public void BuyChamp()
    {
        CloseDialog();
        User playerDetail = GameManager.Instance.userData.User;

        // A missing user is treated as a hard error rather than ignored.
        if (playerDetail == null)
            throw new Exception("No user set in buyItem!");

        ShopOffer offer;
        if (playerDetail.GetOwnedStatus(currentChamp) == OwnedStatus.Owned)
        {
            offer = currentSkin.PrimaryOffer;
        }
        else
        {
            offer = currentChamp.PrimaryOffer;
        }

        playerDetail.BuyItemGroupWithItemGroup(offer.Items, 1, offer.Prices, 1, (bool didBuy) =>
        {
            if (didBuy)
            {
                ObjectiveEvents.RegisterBuyShopItemEvent(offer);
                AnalyticsManager.Instance.TrackShopOfferBought(playerDetail, offer);

                GameManager.Instance.saveStateManager.UpdateUser(playerDetail, delegate () { });
                UIManager.Instance.OpenInformationPopup("Success", "Thank you for your purchase!", false);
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
        DoEquipSkin();
    }

    /// <summary>
    /// Equips currentSkin only after the confirmation popup is accepted, then redraws and runs
    /// successCallback. Declining does nothing, so the game start that OnStart passes in is skipped
    /// as well.
    /// </summary>
    public void DoEquipSkin(Action successCallback = null)
    {
        User localPlayer = GameManager.Instance.userData.User;

        UIManager.Instance.OpenConfirmationPopup("Equip Outfit?", "Equipping outfit will affect all active games", delegate ()
        {
            localPlayer.EquipSkin(currentSkin);
            UpdateUI();
            if (successCallback != null)
                successCallback();
        },
        delegate ()
        {

        });
    }

    #endregion

    /// <summary>
    /// Hides the power dialog in every case, returns whether a power dialog was recorded as open,
    /// and resets dialogNumber to -1.
    /// </summary>
    private bool CloseDialog()
    {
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
        // Tapping the power whose dialog is already open closes it, so the same button toggles the
        // dialog.
        if (dialogNumber == powerNumber)
        {
            CloseDialog();
            return;
        }

        ChampPower power = currentChamp.GetPower(powerNumber);

        detailPowerName.text = power.powerName;
        detailDialog.SetActive(true);

        dialogNumber = powerNumber;

        // Moves the dialog horizontally under the tapped power's icon; any index other than 0 or 1
        // uses the third icon.
        float xPosition = (powerNumber == 0) ? Power1Image.transform.position.x :
                          (powerNumber == 1) ? Power2Image.transform.position.x :
                          Power3Image.transform.position.x;

        detailDialog.transform.position = new Vector3(xPosition, detailDialog.transform.position.y, detailDialog.transform.position.z);
        detailPowerDescription.text = power.Description;
        int charges = power.Charges;
        // Pluralises the uses line: 1 gives "1 use per game" and 3 gives "3 uses per game".
        var chargesDescriptor = charges + " use" + (charges != 1 ? "s" : "") + " per game";

        detailUsesDescription.text = chargesDescriptor;
    }
}
