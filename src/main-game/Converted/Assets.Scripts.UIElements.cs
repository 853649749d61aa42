/*
 * Unity UI components for the lobby, shop and in-game screens. The bottom tab bar switches pages,
 * gates the Missions and Clubs tabs by champ level and shows badge counts. Champ cards show a
 * champ or skin with its owned state and shop price, and pass taps back to whichever screen set
 * them up. Friend rows start games against friends or claim matchmaking games. The remaining
 * components handle emote buttons, pull-to-refresh on the games list and picking a letter for a
 * blank tile. Each component reads shared state through the GameManager and UIManager singletons,
 * and the ones with an Init method expect it to run before taps arrive.
 */
using System.Collections.Generic;
using System;
/// <summary>
/// Bottom navigation bar. Each tab handler returns early when its page is already showing, so
/// tapping the current tab plays no sound and sends no analytics.
/// </summary>
public class UIBottomTabBar : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject GamesBadge;
	public UnityEngine.UI.Text GamesBadgeCount;
	public UnityEngine.GameObject ShopBadge;
	public UnityEngine.UI.Text ShopBadgeCount;
	public UnityEngine.GameObject ObjectivesBadge;
	public UnityEngine.UI.Text ObjectivesBadgeCount;
	public UnityEngine.GameObject ClubBadge;
	public UnityEngine.UI.Text ClubBadgeCount;
	public UnityEngine.GameObject FriendsBadge;
	public UnityEngine.UI.Text FriendsBadgeCount;
	public UnityEngine.CanvasGroup Background;
	public UnityEngine.CanvasGroup ContentCanvasGroup;
	public UnityEngine.UI.Image ContentHider;
	public UIBottomTabBar()
	{
	}
	/// <summary>
	/// The mission toasts popup is closed before the page switch. This keeps it from staying on
	/// screen over the new page.
	/// </summary>
	public void OnGamesButton()
	{
		if (UIManager.Instance.IsPageActive(MenuPages.MainPage))
		{
			return;
		}
		UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
		UIManager.Instance.ShowPage(MenuPages.MainPage, false);
		AnalyticsManager.Instance.TrackTabTapped(GameManager.Instance.userData.User, BottomBarTab.GamesPage);
	}
	public void OnShopButton()
	{
		if (UIManager.Instance.IsPageActive(MenuPages.ShopPage))
		{
			return;
		}
		UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
		UIManager.Instance.ShowPage(MenuPages.ShopPage, false);
		AnalyticsManager.Instance.TrackTabTapped(GameManager.Instance.userData.User, BottomBarTab.ShopPage);
	}
	public void OnObjectivesButton()
	{
		// The Objectives tab also counts as current while the letters collection page is open.
		if (UIManager.Instance.IsPageActive(MenuPages.ObjectiveListPage) || UIManager.Instance.IsPageActive(MenuPages.LettersCollectionPage))
		{
			return;
		}
		// When missions are still locked, the tab only shows an info popup naming the unlock
		// level. The analytics tap is tracked in both cases.
		if (GameManager.Instance.userData.User.ObjectivesProgressManager.ShouldShowMissions)
		{
			UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);
			SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
			UIManager.Instance.ShowPage(MenuPages.ObjectiveListPage, false);
			// ShowPage runs first so that the page is active when DoIfActive looks for it. The
			// page is then given the current user.
			UIManager.Instance.DoIfActive<ObjectiveListPage>(new System.Action<ObjectiveListPage>(delegate(ObjectiveListPage page)
				{
					page.Init(GameManager.Instance.userData.User);
				}));
		}
		else
		{
			UIManager.Instance.OpenInformationPopup("Missions!", "The Missions feature will unlock when you get a Champ to level " + GameManager.Instance.designInformation.objectivesStartLevel, false);
		}
		AnalyticsManager.Instance.TrackTabTapped(GameManager.Instance.userData.User, BottomBarTab.ObjectivesPage);
	}
	public void OnClubButton()
	{
		if (UIManager.Instance.IsPageActive(MenuPages.ClubPage))
		{
			return;
		}
		User user;
		user = GameManager.Instance.userData.User;
		// Clubs unlock once any champ reaches clubsStartLevel. For example, with a start level of
		// 5, a best champ at level 4 gets the popup and one at level 5 opens the page.
		if (user.ChampLevels.MaxChampLevel() >= GameManager.Instance.designInformation.clubsStartLevel)
		{
			UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);
			SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
			UIManager.Instance.ShowPage(MenuPages.ClubPage, false);
			UIManager.Instance.DoIfActive<ClubPage>(new System.Action<ClubPage>(delegate(ClubPage page)
				{
					page.Init(GameManager.Instance.userData.User);
				}));
		}
		else
		{
			UIManager.Instance.OpenInformationPopup("Clubs!", "The Clubs feature will unlock when you get a Champ to level " + GameManager.Instance.designInformation.clubsStartLevel, false);
		}
		AnalyticsManager.Instance.TrackTabTapped(GameManager.Instance.userData.User, BottomBarTab.ClubPage);
	}
	public void OnFriendsButton()
	{
		if (UIManager.Instance.IsPageActive(MenuPages.FriendsPage))
		{
			return;
		}
		UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
		UIManager.Instance.ShowPage(MenuPages.FriendsPage, false);
		AnalyticsManager.Instance.TrackTabTapped(GameManager.Instance.userData.User, BottomBarTab.FriendsPage);
	}
	/// <summary>
	/// Transform.Find with a plain name checks only direct children, so this searches depth-first.
	/// It checks a node's direct children, then recurses into each child in order, and returns the
	/// first match or null.
	/// </summary>
	private UnityEngine.Transform GetChildByNameRecurse(string childName, UnityEngine.Transform root)
	{
		UnityEngine.Transform child;
		child = root.Find(childName);
		if (child != null)
		{
			return child;
		}
		foreach (UnityEngine.Transform loopVar0 in root)
		{
			child = this.GetChildByNameRecurse(childName, loopVar0);
			if (child != null)
			{
				return child;
			}
		}
		return null;
	}
	/// <summary>
	/// Hides all five page variants of the bar and shows the one for the tab. It then rebinds the
	/// badge fields to that variant's buttons, so values set in the inspector are replaced.
	/// </summary>
	public void Init(BottomBarTab tab)
	{
		base.transform.Find("MainPage").gameObject.SetActive(false);
		base.transform.Find("ClubPage").gameObject.SetActive(false);
		base.transform.Find("FriendsPage").gameObject.SetActive(false);
		base.transform.Find("ShopPage").gameObject.SetActive(false);
		base.transform.Find("MissionsPage").gameObject.SetActive(false);

		// MissionsPage is the fallback, so ObjectivesPage and any other unmatched tab use it. For
		// example, BottomBarTab.ObjectivesPage leaves pageName as "MissionsPage".
		var pageName = "MissionsPage";
		switch (tab)
		{
			case BottomBarTab.GamesPage:
				pageName = "MainPage";
				break;
			case BottomBarTab.ClubPage:
				pageName = "ClubPage";
				break;
			case BottomBarTab.FriendsPage:
				pageName = "FriendsPage";
				break;
			case BottomBarTab.ShopPage:
				pageName = "ShopPage";
				break;
			default:
				break;
		}

		var currPage = base.transform.Find(pageName);
		currPage.gameObject.SetActive(true);

		// Each button in the active variant needs a Badge descendant that has a direct child named
		// Text.
		ShopBadge = GetChildByNameRecurse("Badge", currPage.Find("ShopButton")).gameObject;
		ShopBadgeCount = GetChildByNameRecurse("Badge", currPage.Find("ShopButton")).Find("Text").GetComponent<UnityEngine.UI.Text>();
		ObjectivesBadge = GetChildByNameRecurse("Badge", currPage.Find("ObjectivesButton")).gameObject;
		ObjectivesBadgeCount = GetChildByNameRecurse("Badge", currPage.Find("ObjectivesButton")).Find("Text").GetComponent<UnityEngine.UI.Text>();
		GamesBadge = GetChildByNameRecurse("Badge", currPage.Find("GamesButton")).gameObject;
		GamesBadgeCount = GetChildByNameRecurse("Badge", currPage.Find("GamesButton")).Find("Text").GetComponent<UnityEngine.UI.Text>();
		FriendsBadge = GetChildByNameRecurse("Badge", currPage.Find("FriendsButton")).gameObject;
		FriendsBadgeCount = GetChildByNameRecurse("Badge", currPage.Find("FriendsButton")).Find("Text").GetComponent<UnityEngine.UI.Text>();
		ClubBadge = GetChildByNameRecurse("Badge", currPage.Find("ClubButton")).gameObject;
		ClubBadgeCount = GetChildByNameRecurse("Badge", currPage.Find("ClubButton")).Find("Text").GetComponent<UnityEngine.UI.Text>();

		// Sets each button's disabled sprite to its current sprite. With sprite-swap transitions,
		// a non-interactable button then looks the same as a normal one.
		List<string> buttonNames = new List<string> { "ShopButton", "ObjectivesButton", "GamesButton", "FriendsButton", "ClubButton" };
		foreach (string buttonName in buttonNames)
		{
			UnityEngine.UI.Button button;
			button = currPage.Find(buttonName).GetComponent<UnityEngine.UI.Button>();

			UnityEngine.UI.SpriteState state;
			state = button.spriteState;
			state.disabledSprite = button.image.sprite;
			button.spriteState = state;
		}

		// All badges start hidden. Only the clubs badge is then recomputed here.
		GamesBadge.SetActive(false);
		ShopBadge.SetActive(false);
		ObjectivesBadge.SetActive(false);
		ClubBadge.SetActive(false);
		FriendsBadge.SetActive(false);

		UpdateClubsBadge();
	}
	/// <summary>
	/// The clubs badge count is unread chat messages across all clubs plus pending officer actions.
	/// For example, 3 unread plus 1 action shows "4", and a total of 0 hides the badge.
	/// </summary>
	public void UpdateClubsBadge()
	{
		int clubsUnreadCount;
		clubsUnreadCount = GameManager.Instance.userData.User.ChatManager.GetUnreadCountForAllClubs();
		clubsUnreadCount += GameManager.Instance.userData.User.ClubManager.GetTotalPendingOfficerActions();
		// The null checks let this run before Init has bound the badge fields.
		if (ClubBadge != null)
		{
			ClubBadge.SetActive(clubsUnreadCount > 0);
		}
		if (ClubBadgeCount != null)
		{
			ClubBadgeCount.text = clubsUnreadCount.ToString();
		}
	}
}
/// <summary>
/// A card for one champ or one skin. Its owned status, selection, price and badges are rebuilt by
/// UpdateUI.
/// </summary>
public class UIChamp : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image ownedBG;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image unownedBG;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image selectedBorder;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image champAvatar;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image champBackground;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image LockBanner;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject PriceContainer;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image PriceCurrency;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text PriceAmount;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text OwnedText;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject EquipedView;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject freeRotationBadge;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject saleBanner;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject newBadge;
	[UnityEngine.SerializeField]
	private UnityEngine.Material greyMaterial;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject ChampXpMeter;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text ChampXpLevel;
	/// <summary>
	/// The context fields record who created the card, and OnTap forwards to each of them that is
	/// non-null.
	/// </summary>
	private ShopOffer shopOffer;
	private LobbyPage lobby;
	private CampaignLobbyPopup campaignLobby;
	private ShopTabChamps champsTab;
	private ShopTabSkins skinsTab;
	private bool selected;
	private User user;
	private bool showPrice;
	private bool showPriceOnFreeRotation;
	public UIChamp()
	{
	}
	[UnityEngine.HideInInspector]
	public Champ champRef
	{
		get;
		private set;
	}
	[UnityEngine.HideInInspector]
	public Skin skinRef
	{
		get;
		private set;
	}
	public ShopOffer ShopOffer
	{
		get
		{
			return shopOffer;
		}
	}
	/// <summary>
	/// Shop champ context. Prices are shown for unowned champs and for free-rotation champs.
	/// </summary>
	public void Init(Champ _champInfo, ShopTabChamps _champsTab, ShopOffer _shopOffer, User _user)
	{
		champRef = _champInfo;
		skinRef = null;
		champAvatar.sprite = _champInfo.ChampIcon;
		lobby = null;
		champsTab = _champsTab;
		skinsTab = null;
		shopOffer = _shopOffer;
		selected = false;
		user = _user;
		showPrice = true;
		showPriceOnFreeRotation = true;
		UpdateUI();
	}
	/// <summary>
	/// Campaign lobby context. Prices are hidden for free-rotation champs.
	/// </summary>
	public void Init(Champ _champInfo, CampaignLobbyPopup _lobby, ShopOffer _shopOffer, User _user)
	{
		champRef = _champInfo;
		skinRef = null;
		champAvatar.sprite = _champInfo.ChampIcon;
		campaignLobby = _lobby;
		lobby = null;
		champsTab = null;
		skinsTab = null;
		shopOffer = _shopOffer;
		selected = false;
		user = _user;
		showPriceOnFreeRotation = false;
		UpdateUI();
	}
	public void Init(Champ _champInfo, LobbyPage _lobby, ShopOffer _shopOffer, User _user)
	{
		champRef = _champInfo;
		skinRef = null;
		champAvatar.sprite = _champInfo.ChampIcon;
		lobby = _lobby;
		champsTab = null;
		skinsTab = null;
		shopOffer = _shopOffer;
		selected = false;
		user = _user;
		showPriceOnFreeRotation = false;
		UpdateUI();
	}
	/// <summary>
	/// Skin card. champRef becomes null, so UpdateUI reads the owned status from the skin and sets
	/// the equipped and owned views.
	/// </summary>
	public void Init(Skin _skinInfo, ShopTabSkins _skinsTab, ShopOffer _shopOffer, User _user)
	{
		champRef = null;
		skinRef = _skinInfo;
		champAvatar.sprite = _skinInfo.Image;
		lobby = null;
		champsTab = null;
		skinsTab = _skinsTab;
		shopOffer = _shopOffer;
		selected = false;
		user = _user;
		showPrice = true;
		showPriceOnFreeRotation = true;
		UpdateUI();
	}
	public void OnTap()
	{
		if (lobby != null)
		{
			lobby.ChangeChamp(champRef);
		}
		if (campaignLobby != null)
		{
			campaignLobby.ChangeChamp(champRef);
		}
		if (champsTab != null)
		{
			champsTab.ChangeChamp(champRef, shopOffer);
			AnalyticsManager.Instance.TrackShopChampTapped(user, champRef);
		}
		if (skinsTab != null)
		{
			skinsTab.ChangeChamp(skinRef, shopOffer);
			AnalyticsManager.Instance.TrackShopOutfitTapped(user, skinRef);
		}
	}
	public void SelectChamp()
	{
		selected = true;
		UpdateUI();
	}
	public void DeselectChamp()
	{
		selected = false;
		UpdateUI();
	}
	/// <summary>
	/// Derives every visual from the owned status. Cards that are neither owned nor free-rotation
	/// are greyed out.
	/// </summary>
	private void UpdateUI()
	{
		OwnedStatus ownedStatus;
		if (champRef != null)
		{
			ownedStatus = user.GetOwnedStatus(champRef);
		}
		else
		{
			ownedStatus = user.GetOwnedStatus(skinRef);
		}
		bool ownedChamp, freeRotationChamp;
		ownedChamp = ownedStatus == OwnedStatus.Owned;
		freeRotationChamp = ownedStatus == OwnedStatus.FreeRotation;
		// The XP meter is optional. It is shown only for owned champs, but its level text is set
		// either way.
		if (ChampXpMeter != null)
		{
			ChampXpMeter.SetActive(ownedChamp);
			ChampXpLevel.text = user.ChampLevels.GetChampLevel(champRef).CurrentLevel.ToString();
		}
		freeRotationBadge.SetActive(freeRotationChamp);
		if (!ownedChamp && !freeRotationChamp)
		{
			champAvatar.material = greyMaterial;
		}
		else
		{
			champAvatar.material = null;
		}
		selectedBorder.gameObject.SetActive(selected);
		if (unownedBG != null)
		{
			unownedBG.gameObject.SetActive(ownedStatus == OwnedStatus.UnOwned);
		}
		if (ownedBG != null)
		{
			ownedBG.gameObject.SetActive(ownedStatus != OwnedStatus.UnOwned);
		}
		// The sale banner and new badge are reset each refresh, so a card reused for another offer
		// does not keep a stale badge.
		if (saleBanner != null)
		{
			saleBanner.SetActive(false);
		}
		if (newBadge != null)
		{
			newBadge.SetActive(false);
		}
		if (shopOffer != null)
		{
			// A price is shown only when there is an offer, and the item is unowned or is
			// free-rotation in a context that allows it. showPrice must also be set.
			if (ownedStatus == OwnedStatus.UnOwned || (ownedStatus == OwnedStatus.FreeRotation && showPriceOnFreeRotation))
			{
				if (showPrice)
				{
					// Free-rotation items never show the sale or new badge. Sale takes precedence
					// over new.
					if (!freeRotationChamp)
					{
						if (shopOffer.IsSale)
						{
							if (saleBanner != null)
							{
								saleBanner.SetActive(true);
							}
						}
						else if (shopOffer.IsNew && newBadge != null)
						{
							newBadge.SetActive(true);
						}
					}
					Dictionary<string, int> prices;
					prices = shopOffer.Prices.Items;
					bool hasCurrencyPrice;
					hasCurrencyPrice = false;
                    // Only currency items count toward the price. If several entries are currency,
                    // the last one enumerated sets the amount and icon, and with none the price
                    // container is hidden.
                    foreach (KeyValuePair<string, int> priceEntry in prices)
					{
						Item itemData;
						itemData = GameManager.Instance.itemManager.getItemById(priceEntry.Key);
						if (itemData.Type == "Currency")
						{
							PriceAmount.text = (priceEntry.Value).ToString();
							PriceCurrency.sprite = itemData.Icon;
							hasCurrencyPrice = true;
						}
					}
					PriceContainer.gameObject.SetActive(hasCurrencyPrice);
				}
				else
				{
					PriceContainer.gameObject.SetActive(false);
				}
			}
			else
			{
				PriceContainer.gameObject.SetActive(false);
				OwnedText.gameObject.SetActive(true);
			}
		}
		else if (ownedStatus == OwnedStatus.UnOwned)
		{
			PriceContainer.gameObject.SetActive(false);
			OwnedText.gameObject.SetActive(false);
		}
		else
		{
			PriceContainer.gameObject.SetActive(false);
			OwnedText.gameObject.SetActive(true);
		}
		// For skins, this overrides the earlier OwnedText choice. An owned skin shows either the
		// equipped view or the owned text, depending on whether the user has it equipped on its
		// champ.
		if (skinRef != null)
		{
			bool equipedSkin;
			equipedSkin = user.GetEquippedSkin(skinRef.Champ) == skinRef;
			EquipedView.SetActive(ownedStatus == OwnedStatus.Owned && equipedSkin);
			OwnedText.gameObject.SetActive(ownedStatus == OwnedStatus.Owned && !equipedSkin);
		}
	}
	/// <summary>
	/// Replaces the avatar with the icon of the champ's equipped skin. It does nothing for skin
	/// cards.
	/// </summary>
	public void UpdateSpriteToEquippedSkin()
	{
		if (champRef != null)
		{
			champAvatar.sprite = user.GetEquippedSkin(champRef).Icon;
		}
	}
}
/// <summary>
/// A radial emote option. A tap sends its id to the in-game page, and the label is kept separate
/// from the text shown.
/// </summary>
public class UIEmoteButton : UnityEngine.MonoBehaviour
{
	public UnityEngine.UI.Text textElement;
	private string emoteId;
	private string emoteText;
	private InGamePage page;
	public UIEmoteButton()
	{
	}
	public void Init(InGamePage _page, string _emoteId, string _emoteText)
	{
		page = _page;
		emoteId = _emoteId;
		emoteText = _emoteText;
		textElement.text = emoteText;
	}
	public void OnClick()
	{
		page.Emote(emoteId);
	}
	/// <summary>
	/// Sets the label's local Z rotation to the negative of angle. For example, 30 gives -30.
	/// </summary>
	public void SetTextAngle(float angle)
	{
		textElement.gameObject.transform.localEulerAngles = new UnityEngine.Vector3(0.0F, 0.0F, -angle);
	}
	/// <summary>
	/// Fades the button with one alpha value, keeping the background light grey and the text black.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		GetComponent<UnityEngine.UI.Image>().color = new UnityEngine.Color(0.8F, 0.8F, 0.8F, alpha);
		textElement.color = new UnityEngine.Color(0.0F, 0.0F, 0.0F, alpha);
	}
}
/// <summary>
/// A row for either a friend or an open matchmaking game. Which reference is set decides the
/// display name, the user id and what the play button does.
/// </summary>
public class UIFriendElement : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject normalState;
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject loadingState;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text friendName;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text friendStatus;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image friendStatusImg;
	/// <summary>
	/// Chosen per row in the inspector. It is passed along with the lobby event and decides whether
	/// the new-opponent notice is sent.
	/// </summary>
	[UnityEngine.SerializeField]
	private GameStartMode gameStartMode;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image profileIcon;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text remoteProfileLetter;
	public UserFriend friendRef;
	public MatchMakingGame gameRef;
	public UIFriendElement()
	{
	}
	/// <summary>
	/// The profile icon stays hidden until AssetManager fetches the sprite into it. Rows without a
	/// profile URL keep only the initial letter.
	/// </summary>
	public void InitUIFriendElem(UserFriend friend)
	{
		friendRef = friend;
		// SetOnlineStatus on the next line may overwrite this text with a last-online message.
		friendStatus.text = ((friendRef.onlineStatus) ? ("ONLINE NOW!") : (string.Empty));
		SetOnlineStatus(friendRef.onlineStatus);
		UpdateFriendsName();
		profileIcon.gameObject.SetActive(false);
		string profileUrl;
		profileUrl = friend.profileURL;
		if (!string.IsNullOrEmpty(profileUrl))
		{
			AssetManager.Instance.GetProfileSprite(profileUrl, friend.profileCacheKey, profileIcon, null);
		}
	}
	public void InitUIFriendElem(MatchMakingGame game)
	{
		gameRef = game;
		bool isOnline;
		isOnline = GameManager.Instance.userData.IsUserOnline(game.userId);
		SetOnlineStatus(isOnline);
		UpdateFriendsName();
		profileIcon.gameObject.SetActive(false);
		string profileUrl;
		profileUrl = game.profileUrl;
		if (!string.IsNullOrEmpty(profileUrl))
		{
			AssetManager.Instance.GetProfileSprite(profileUrl, game.profileCacheKey, profileIcon, null);
		}
	}
	public void InitLoadingMessage()
	{
		normalState.SetActive(false);
		loadingState.SetActive(true);
	}
	/// <summary>
	/// A friend's display name wins over a game's user name. The game name is upper-cased, and with
	/// neither the result is empty.
	/// </summary>
	private string getDisplayName()
	{
		if (friendRef != null)
		{
			return friendRef.GetDisplayName();
		}
		if (gameRef != null && gameRef.userName != null)
		{
			return gameRef.userName.ToUpper();
		}
		return string.Empty;
	}
	/// <summary>
	/// Falls back to the game's user id whenever no friend is set.
	/// </summary>
	private string getUserId()
	{
		if (friendRef != null)
		{
			return friendRef.userId;
		}
		return gameRef.userId;
	}
	public void UpdateFriendsName()
	{
		friendName.text = getDisplayName();
		remoteProfileLetter.text = UIUtils.GetInitialLetter(friendName.text).ToUpper();
	}
	/// <summary>
	/// For a friend, the profile is fetched first. Only a non-empty response fires the lobby event
	/// and opens the lobby, while empty and error responses do nothing.
	/// </summary>
	public void OnPlayButton()
	{
		if (friendRef != null)
		{
			string userId;
			userId = getUserId();
			GameManager.Instance.saveStateManager.GetUserProfileById(userId, new System.Action<string>(delegate(string _reponse)
				{
					if (!string.IsNullOrEmpty(_reponse))
					{
						WordsUser _user;
						_user = new WordsUser(userId, _reponse);
						GameManager.Instance.eventManager.OnLobbyPlayerChecked.Invoke(_user, gameStartMode);
						if (gameStartMode == GameStartMode.SomeoneNew)
						{
							FirebaseFunctionsManager.DidStartPlaysomeoneNewGameAgainst(userId);
						}
						UIManager.Instance.ShowPage(MenuPages.LobbyPage, false);
					}
				}), new System.Action<string>(delegate(string _reponse)
				{
				}));
		}
		else if (gameRef != null)
		{
			User myUser;
			myUser = GameManager.Instance.userData.User;
			// The spinner stays up until one of the three claim callbacks closes it.
			UIManager.ShowSpinner();
			GameManager.Instance.saveStateManager.FirebaseDatabaseManager.ClaimMatchmakingGame(gameRef.gameId, myUser.DisplayName,
				new System.Action<string, SimpleJSON.JSONObject, SimpleJSON.JSONObject>(ClaimMatchmakingSuccess),
				new System.Action(ClaimMatchmakingTooLate),
				new System.Action<string>(ClaimMatchmakingFailure));
		}
	}
	public void ClaimMatchmakingSuccess(string gameId, SimpleJSON.JSONObject detail, SimpleJSON.JSONObject summary)
	{
		UIManager.CloseSpinner();
		LocalGame newGameRef;
		newGameRef = GameManager.Instance.userData.GetLocalGame(gameId, detail, summary);
		UIManager.Instance.ShowWithArgs<LobbyPage>(delegate(LobbyPage page)
			{
				page.Show(newGameRef);
			});
	}
	/// <summary>
	/// The game was taken by someone else. This row is hidden so it cannot be tapped again.
	/// </summary>
	public void ClaimMatchmakingTooLate()
	{
		UIManager.CloseSpinner();
		UIManager.Instance.OpenInformationPopup("Sorry", "That user is no longer available", false);
		this.gameObject.SetActive(false);
	}
	public void ClaimMatchmakingFailure(string reason)
	{
		UIManager.CloseSpinner();
		UIManager.Instance.OpenInformationPopup("Sorry", "There was an error, please try again later", false);
		BLLogger.LogError("Matchmaking Failure: " + reason);
	}
	/// <summary>
	/// Offline rows show how long ago the user was last seen, using the timestamp from their cached
	/// summary.
	/// </summary>
	public void SetOnlineStatus(bool isOnline)
	{
		if (isOnline)
		{
			friendStatus.text = "ONLINE NOW!";
			friendStatusImg.gameObject.SetActive(true);
		}
		else
		{
			friendStatusImg.gameObject.SetActive(false);
			UserSummary user;
			user = GameManager.Instance.userData.GetUserSummary(getUserId());
			if (user != null)
			{
				long lastTimeStamp;
				lastTimeStamp = user.Timestamp;
				// A summary with a zero timestamp, or no summary, clears the text. A timestamp at
				// or after the current client time returns early and leaves the text unchanged.
				if (lastTimeStamp > 0)
				{
					long timeDelta;
					timeDelta = Epoch.ClientTimeCurrentMillsecond() - lastTimeStamp;
					if (timeDelta > 0)
					{
						// Deltas at or beyond this threshold show fixed text. Shorter ones are
						// passed to formatTime in seconds, so a delta of 90000 ms becomes 90.
						if (timeDelta >= 1814400000)
						{
							friendStatus.text = "Last online 2+wk ago";
						}
						else
						{
							string timeSinceString;
							timeSinceString = UIObjectivesItem.formatTime((int)(timeDelta / 1000), 1);
							friendStatus.text = "Last online " + timeSinceString + " ago";
						}
					}
					return;
				}
			}
			friendStatus.text = string.Empty;
		}
	}
}
/// <summary>
/// Refreshes the current game state when a drag on the scroll view ends with the content pulled
/// past a threshold.
/// </summary>
public class UIGamesRefreshPull : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.IEndDragHandler
{
	private UnityEngine.UI.ScrollRect scroll;
	public UIGamesRefreshPull()
	{
	}
	private void Start()
	{
		scroll = GetComponent<UnityEngine.UI.ScrollRect>();
	}
	public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
	{
		// For example, a top offset of -250 triggers a refresh and -150 does not.
		if (scroll.content.offsetMax.y < -200)
		{
			GameManager.Instance.stateMachine.RefreshCurrentState();
		}
	}
}
/// <summary>
/// One choice in the blank-tile letter picker.
/// </summary>
public class UILetter : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	public UnityEngine.UI.Text tileLetter;
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Image background;
	[UnityEngine.SerializeField]
	private LetterTile letterRef;
	private BlankLettersPopup blPopup;
	public UILetter()
	{
	}
	public void Init(char _tileLetter, LetterTile _letterRef, BlankLettersPopup _blPopup)
	{
		tileLetter.text = _tileLetter.ToString().ToUpper();
		letterRef = _letterRef;
		blPopup = _blPopup;
	}
	/// <summary>
	/// The letter is set before the event and again after it, so the tile ends with the chosen
	/// letter after listeners run. The popup is closed last.
	/// </summary>
	public void OnLetterPressed()
	{
		string letter;
		letter = tileLetter.text.ToUpper();
		letterRef.SetLetterFromBlank(letter);
		GameManager.Instance.eventManager.OnBlankLetterSelected.Invoke(letterRef);
		letterRef.SetLetterFromBlank(letter);
		blPopup.CloseFromLetter();
	}
}
/// <summary>
/// Shows a single letter string as given, without changing its case.
/// </summary>
public class UIMainGameLetter : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private UnityEngine.UI.Text letter;
	public UIMainGameLetter()
	{
	}
	public void InitWithLetter(string l)
	{
		letter.text = l;
	}
}
