/*
 * Runs the games list screen. Show subscribes CreateGames to the event manager's
 * RefreshCurrentGames event, runs the user's objective and campaign checks, builds the banner, the
 * game cells and the club invite cells, and then opens at most one popup: the starter champ popup
 * or the mission toasts popup. Hide removes that subscription. CreateGames destroys every cell and
 * rebuilds five groups of matches from userData, each in its own container, and may then add a
 * story mode cell to the "your move" group. When the page transition ends,
 * OnTransitionInIsFinished picks one onboarding or prompt flow. Invite and game removal work
 * through async callbacks that edit inviteCells and gamesList, which must match the objects that
 * exist in the scene.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MainPage : MenuPage
{
	// GameList
	[SerializeField] private GameObject myGamesContainer = null;
	[SerializeField] private GameObject otherGamesContainer = null;
	/// <summary>
	/// CreateUIGames uses uiGamesPrefabLastCell for the final id of each group and this prefab for
	/// all the others.
	/// </summary>
	[SerializeField] private UIMainPageGames uiGamesPrefab = null;
	[SerializeField] private UIMainPageGames uiGamesPrefabLastCell = null;
	[SerializeField] private SecondChampMainPageCell uiSecondChampPrefab = null;
	[SerializeField] private SecondChampMainPageCell uiSecondChampPrefabLastCell = null;
	/// <summary>
	/// The LastCell variant is used when the campaign cell is the only cell in the "your move"
	/// group, because that container is still inactive.
	/// </summary>
	[SerializeField] private CampaignMainPageCell campaignCellPrefab = null;
	[SerializeField] private CampaignMainPageCell campaignCellPrefabLastCell = null;
	[Space(20)]
	[SerializeField] private GameObject seeWhoWonLabel = null;
	[SerializeField] private GameObject seeWhoWonContainer = null;
	[SerializeField] private GameObject yourMoveLabel = null;
	[SerializeField] private GameObject theirMoveLabel = null;
	[SerializeField] private GameObject matchmakingLabel = null;
	[SerializeField] private GameObject matchmakingContainer = null;
	[SerializeField] private GameObject endedGamesLabel = null;
	[SerializeField] private GameObject endedGamesContainer = null;
	[SerializeField] private Button editEndedBtn = null;
	[Space(20)]
	// Buttons
	[SerializeField] private GameObject createGameButton = null;
	[Space(5)]
	[SerializeField] private GameObject createNewGameContainer = null;
	// Invites
	[Space(20)]
	[SerializeField] private GameObject invitesLabel = null;
	[SerializeField] private GameObject inviteContainer = null;
	[SerializeField] private PendingInviteCell inviteCellPref = null;
	/// <summary>
	/// Holds the instantiated invite cells. PopulatePendingInvites destroys and empties the list
	/// before it fetches again, and RemoveInviteCell removes one entry by club id.
	/// </summary>
	private List<PendingInviteCell> inviteCells = new List<PendingInviteCell>();

	[SerializeField] private UsernameSearchElement usernameSearchElem = null;

	/// <summary>
	/// Changed only through setIsGameAlreadyLoading, which shows or closes the spinner on each real
	/// change.
	/// </summary>
	private bool isGameLoading;

	[SerializeField] private Text changeDatabaseLabel = null;

	/// <summary>
	/// Holds every cell that CreateUIGames creates. Clear destroys and empties it, and the update,
	/// reject and delete methods search it by game or user.
	/// </summary>
	private List<UIMainPageGames> gamesList = new List<UIMainPageGames>();
	private SecondChampMainPageCell secondChampCell;
	private CampaignMainPageCell campaignCell;

	[SerializeField] private LobbyBanner banner = null;

	[SerializeField] private ChampSprite ftueChamp = null;
	[SerializeField] private Animator ftueChampAnimator = null;

	// Debug buttons
	[Header("Debug buttons")]
	[SerializeField] private GameObject debugButton = null;
	[SerializeField] private GameObject nukeGamesBtn = null;
	[SerializeField] private GameObject changeDB = null;
	[SerializeField] private GameObject deleteFiles = null;
	[SerializeField] private GameObject deleteUser = null;
    [SerializeField] private GameObject wipeCampaigns = null;
	[SerializeField] private GameObject changeBlur = null;
	[SerializeField] private GameObject showSpinner = null;
	[SerializeField] private GameObject welcomeBackCard = null;
	[SerializeField] private GameObject adsSubscribe = null;
	[SerializeField] private GameObject watchVideo = null;
	[SerializeField] private GameObject setWordfinderTime = null;

	[SerializeField] private Text wordfinderTimeText = null;
	private List<float> wordfinderIntervals = new List<float>
	{
		0.2f,
		0.1f,
		0.05f,
		(float)1 / 30
	};
	private int wordfinderTimeIndex = -1;

	[SerializeField] private Image welcomeBackArrow = null;

	/// <summary>
	/// Show iterates this list without a null check, so it must be assigned in the inspector.
	/// </summary>
	[SerializeField] private List<GameObject> StoryModeObjects = null;

	private Vector3 welcomeBackArrowUp;

	// Misc //
	private bool showMissionsPopup;
	/// <summary>
	/// Advanced in Update only while showMissionsPopup is true.
	/// </summary>
	private float t;
	private bool isDebugActive;


	/// UI EVENTS ///

	public void OnDebugButton()
	{
		// All debug objects flip together. nukeGamesBtn, changeDB, deleteUser and watchVideo are
		// used without null checks, so they must be assigned. The other debug objects are
		// optional.
		isDebugActive = !isDebugActive;
		nukeGamesBtn.SetActive(isDebugActive);
		changeDB.SetActive(isDebugActive);
		deleteUser.SetActive(isDebugActive);

		if (deleteFiles != null)
		{
			deleteFiles.SetActive(isDebugActive);
		}

        if (wipeCampaigns != null)
        {
            wipeCampaigns.SetActive(isDebugActive);
        }

		if (changeBlur != null)
		{
			changeBlur.SetActive(isDebugActive);
		}

		if (showSpinner != null)
		{
			showSpinner.SetActive(isDebugActive);
		}

		if (adsSubscribe != null)
		{
			adsSubscribe.SetActive(isDebugActive);
		}

		watchVideo.SetActive(isDebugActive);

		if (setWordfinderTime != null)
		{
			setWordfinderTime.SetActive(isDebugActive);
		}

		// This runs on every call, in both directions of the toggle.
		UIManager.Instance.FrameRateIndicator.gameObject.SetActive(true);
	}

	/// INITS ///

	public override void Show()
	{
		// The debug toggle button appears only when GameManager reports a non-production build.
		debugButton.SetActive(!GameManager.IsProdBuild());

		var fb = FBManager.Instance; // forcing creation if we haven't already

		// This subscription stays in place until Hide removes it. Each Show must therefore be
		// paired with a Hide, or every refresh event would call CreateGames once for each extra
		// subscription.
		GameManager.Instance.eventManager.RefreshCurrentGames += CreateGames;
		usernameSearchElem.Hide();
		updateChangeDbLabel();
		createNewGameContainer.SetActive(false);
		createGameButton.SetActive(true);
		var user = GameManager.Instance.userData.User;

		// Setting this here so we don't double prompt the shop missions popup;
		// we don't want to show it when the starter champ popup is up.
		showMissionsPopup = false;
		if (user != null)
		{
			// These checks run before the popup choice below, which reads showMissionsPopup as set
			// here.
			user.ObjectivesProgressManager.TryStartObjectives(Epoch.Current(), true);
			showMissionsPopup = user.ShopMissionsPopup();

			user.campaignProgress.CheckForExpiringCampaign();
		}

        // Builds the banner, the game list and the invites, and then calls base.Show.
        ShowPage();

		if (user != null)
		{
			// The starter champ flow takes priority. The mission toasts popup opens only when that
			// flow is not triggered. The save after it passes an empty callback, so its result is
			// never observed.
			if (!user.HasStarterChamp && !user.HasSeenFtueFlow)
			{
				DoAssignStarterChamp();
			}
			else if (showMissionsPopup)
			{
				var go = UIManager.Instance.ShowPopup(MenuPopups.MissionToastsPopup);

				// This is the only ShowPopup result in the page that is null-checked. The other
				// callers call GetComponent on the result directly.
				if (go != null)
				{
					var popup = go.GetComponent<MissionToastsPopup>();
					popup.Open(user);
				}


				GameManager.Instance.saveStateManager.UpdateUser(user, () => { });
			}
		}

		BottomTabBar.Init(BottomBarTab.GamesPage);

		// Toggle Story Mode Stubs based on the Campaign state
		bool showStubs = false;
		if (user != null)
		{
			var progressMgr = user.campaignProgress;
			// Stubs show only when there is an active campaign or a next eligible one, and the
			// design flag is also on. With no user they stay hidden.
			showStubs = progressMgr.ActiveCampaign != null || progressMgr.GetNextEligibleCampaign() != null;
		}
			
		foreach (var storyModeGO in StoryModeObjects)
		{
			storyModeGO.SetActive(showStubs && GameManager.Instance.designInformation.ShowStoryModeStubs);
		}

		AdsManager.Instance.LoadInterstitialAd();
	}

	/// <summary>
	/// 1: GamesListPlayButton
	/// 2: activeGameOverlayStoryModePlayButton
	/// 3: bannerCampaignButton
	/// 4: ftue tutorial
	/// </summary>
	public void OnStoryModeButton(int buttonId)
	{
		// User is read without a null check. With no active campaign and none eligible, the method
		// returns before any analytics are sent. Otherwise it closes the create game overlay and
		// shows the intro popup, or opens the campaign page when a campaign is already active.
		var progressManager = GameManager.Instance.userData.User.campaignProgress;
		if (progressManager.ActiveCampaign == null)
		{
			var nextCampaign = progressManager.GetNextEligibleCampaign();
			if (nextCampaign == null)
			{
				return;
			}

			createGameButton.SetActive(true);
			createNewGameContainer.SetActive(false);

			var go = UIManager.Instance.ShowPopup(MenuPopups.CampaignIntroPopup);
			var popup = go.GetComponent<CampaignIntroPopup>();

			popup.Show(nextCampaign);
		}
		else
		{
			UIManager.Instance.ShowPage(MenuPages.CampaignPage, false);
		}

		// Ids outside 1 to 4 are tracked as "UNKNOWN". For example, an id of 3 is sent as
		// "Banner".
		string source = "UNKNOWN";
		if (buttonId == 1)
		{
			source = "GamesList";
		}
		else if (buttonId == 2)
		{
			source = "CreateGamesOverlay";
		}
		else if (buttonId == 3)
		{
			source = "Banner";
		}
		else if (buttonId == 4)
		{
			source = "FTUE";
		}

		AnalyticsManager.Instance.TrackStoryModeShown(GameManager.Instance.userData.User, source);
	}

	public override void OnTransitionInIsFinished()
	{
		var user = GameManager.Instance.userData.User;
		if (user != null)
		{
			CampaignProgress progress = user.campaignProgress.ActiveProgress;
			// Cooldown counts only when there is active progress and its NodeCooldownTimeLeft is
			// positive.
			bool inCooldown = progress != null && progress.NodeCooldownTimeLeft > 0;
			bool hasNewCampaign = user.campaignProgress.GetNextEligibleCampaign() != null;
			bool hasInProgressCampaign = progress != null;

			// The first matching branch wins. Example: a user with a starter champ, no eligible
			// campaign, no progress, 1 games FTUE game started and FtueGameText.Count of 3 gets
			// the games FTUE. At exactly 3 the completion branch runs. A count above 3 falls
			// through to the rating and survey checks.
			if (user.HasStarterChamp && hasNewCampaign && !user.HasSeenCampaignFTUE)
			{
				DoStartCampaignFTUE();
			}
			else if (user.HasStarterChamp && user.GamesFtueNumGamesStarted < GameManager.Instance.designInformation.FtueGameText.Count && (inCooldown || (!hasNewCampaign && !hasInProgressCampaign)))
			{
				// If in cooldown or don't have a campaign do games FTUE
				DoStartGamesFTUEFlow();
			}
			else if (user.GamesFtueNumGamesStarted == GameManager.Instance.designInformation.FtueGameText.Count)
			{
				user.OnGamesFtueComplete();
				GameManager.Instance.saveStateManager.UpdateUser(user, () => { });

				// Runs as a coroutine so the end popup can wait for the champ's slide-in
				// animation.
				StartCoroutine(CreateFtueGamesEnded());
			}
			else if (!user.HasBeenRatingPrompted && GameManager.Instance.designInformation.RateUsFilter.DoesApply(user.GetUserData()))
			{
				// The popup is shown first, and then the user is marked through OnPromptRating and
				// saved.
				var popup = UIManager.Instance.ShowPopup(MenuPopups.RateUsPopup);
				var ratePopup = popup.GetComponent<RateUsPopup>();
				ratePopup.Show();

				user.OnPromptRating();
				GameManager.Instance.saveStateManager.UpdateUser(user, () => { });
			}
			else if (!user.HasBeenSurveyPrompted && GameManager.Instance.designInformation.SurveyFilter.DoesApply(user.GetUserData()))
			{
				var popup = UIManager.Instance.ShowPopup(MenuPopups.SurveyPopup);
				user.OnPromptSurvey();
				GameManager.Instance.saveStateManager.UpdateUser(user, () => { });
			}
		}
	}

	private void Update()
	{
		if (showMissionsPopup)
		{
			t += 2.0f * Time.deltaTime;
			while (t > 2.0f)
			{
				t -= 2.0f;
			}
		}
	}

	private void ShowPage()
	{
		// The banner is hidden when BannerManager has no elements, and Init runs only when the
		// banner is shown.
		var bannerElements = BannerManager.Instance.GetElements();

        if (bannerElements.Count == 0)
        {
            banner.gameObject.SetActive(false);
        }
        else
        {
            banner.gameObject.SetActive(true);
			banner.Init();
        }

		CreateGames();
		PopulatePendingInvites();

		// base.Show runs last, after the list and the invite request have been set up.
		base.Show();
	}

	public override void Hide()
	{
		base.Hide();
		GameManager.Instance.eventManager.RefreshCurrentGames -= CreateGames;
	}


	/// OTHER FUNCTIONS ///

	// supossed to called after game is finished to clean list of opp games
	// call games ulist after the game is ended.
	public void CreateGames()
	{
		// Clear runs first, so cells are never duplicated across refreshes.
		Clear();

		// CHECK IF LIST HAS BEEN CREATED
		if (gamesList != null && gamesList.Count == 0)
		{
			if (!GameManager.Instance.userData.InitialListIsCreated)
			{
				return;
			}
		}

		LoadingTimeManager.RecordLoadingStep(LoadingStep.StartedCreateGamesList);
		GameManager.Instance.userData.ForceOpponentResignStaleMatches();

		var seeWhoWonGameIds = GameManager.Instance.userData.GetMatchesIdsForSeeWhoWon();
		var yourMoveGameIds = GameManager.Instance.userData.GetMatchesIdsWhereIsMyTurn();
		var theirMoveGameIds = GameManager.Instance.userData.GetMatchesIdsWhenIsNotMyTurn();
		var matchmakingGameIds = GameManager.Instance.userData.GetMatchmakingIds();
		var endedGameIds = GameManager.Instance.userData.GetMatchesIdsWhenGameIsOver();

		// Create all the game cells and get the list of games that are in them.
		bool isLastActive;
		int numCells = 0;
		// isLastGroup stays true until a group produces a cell. Groups are built in this order:
		// ended, matchmaking, their move, your move, see who won.
		bool isLastGroup = true;

		// Only the ended group passes isEndedGames as true, and the flag is forwarded to each
		// cell's Init.
		isLastActive = CreateUIGames(endedGameIds, endedGamesContainer, false, isLastGroup, ref numCells, true);
		isLastGroup = isLastGroup && !isLastActive;
		// A group's label and container are hidden when no cell was created. This also happens
		// when ids existed but all their summaries were missing.
		SetActiveMove(endedGamesLabel, endedGamesContainer, isLastActive);

		isLastActive = CreateUIGames(matchmakingGameIds, matchmakingContainer, false, isLastGroup, ref numCells);
		isLastGroup = isLastGroup && !isLastActive;
		SetActiveMove(matchmakingLabel, matchmakingContainer, isLastActive);

		isLastActive = CreateUIGames(theirMoveGameIds, otherGamesContainer, false, isLastGroup, ref numCells);
		isLastGroup = isLastGroup && !isLastActive;
		SetActiveMove(theirMoveLabel, otherGamesContainer, isLastActive);

		isLastActive = CreateUIGames(yourMoveGameIds, myGamesContainer, true, isLastGroup, ref numCells);
		isLastGroup = isLastGroup && !isLastActive;
		SetActiveMove(yourMoveLabel, myGamesContainer, isLastActive);

		isLastActive = CreateUIGames(seeWhoWonGameIds, seeWhoWonContainer, true, isLastGroup, ref numCells);
		isLastGroup = isLastGroup && !isLastActive;
		SetActiveMove(seeWhoWonLabel, seeWhoWonContainer, isLastActive);

		GameManager.Instance.userData.ArchiveStaleMatches();

		// User is read without a null check here. A campaign cell is added only when the current
		// node is a CampaignLevelNode and its state is Available or TimeLocked.
		CampaignProgress progress = GameManager.Instance.userData.User.campaignProgress.ActiveProgress;
		if (progress != null)
		{
			if (progress.ProgressNodeState == CampaignProgress.NodeState.Available ||
				progress.ProgressNodeState == CampaignProgress.NodeState.TimeLocked)
			{
				// ProgressNodeIndex must be a valid index into the config's nodes.
				CampaignNode node = progress.Config.nodes[progress.ProgressNodeIndex];
				bool isLevelNode = (node as CampaignLevelNode) != null;

				if (isLevelNode)
				{
					// If "your move" produced no cells, its container is inactive. The cell then
					// uses the LastCell prefab, and the container and label are switched on.
					// Otherwise the cell moves to sibling index 0, at the top of the group.
					bool isFirst = !myGamesContainer.activeInHierarchy;
					campaignCell = Instantiate(isFirst ? campaignCellPrefabLastCell : campaignCellPrefab);
					campaignCell.Init(progress);

					if (isFirst)
					{
						myGamesContainer.SetActive(true);
						yourMoveLabel.SetActive(true);
					}

					campaignCell.transform.SetParent(myGamesContainer.transform, false);

					// Move the Story Mode Cell
					if (!isFirst)
					{
						campaignCell.transform.SetSiblingIndex(0);
					}
				}
			}
		}

		// Reached only after a full build, never after the early return above.
		UIManager.CloseSpinner();
		GameManager.Instance.OnLoadingComplete();
	}

	/// <summary>
	/// When returning from a game, in most cases we don't need to create new games
	/// </summary>
	public void UpdateGamesInPlace()
	{
		UpdateFriendsNames();
		UpdateOnlineStatuses();
	}

	/// <summary>
	/// Every cell whose game is with userId gets the count, so several games with one opponent all
	/// update.
	/// </summary>
	public void UpdateUnreadMessagesUser(string userId, int unreadCount)
	{
		foreach (UIMainPageGames game in gamesList)
		{
			if (game.IsGameWithUser(userId))
			{
				game.UpdateUnreadMessages(unreadCount);
			}
		}
	}

	public void UpdateFriendsNames()
	{
		foreach (UIMainPageGames game in gamesList)
		{
			game.UpdateFriendsName();
		}
	}

	public void UpdateOnlineStatuses()
	{
		foreach (UIMainPageGames game in gamesList)
		{
			game.UpdateOnlineStatus();
		}
	}

	/// <summary>
	/// Shows or hides a group's label and container together.
	/// </summary>
	private void SetActiveMove(GameObject _label, GameObject _container, bool _isActive)
	{
		_label.SetActive(_isActive);
		_container.SetActive(_isActive);
	}

	/// CLUB INVITES


	private void PopulatePendingInvites()
	{
		// Old cells are destroyed and the section is hidden before the async request. The success
		// callback shows the section again only for a non-empty result. On failure a popup shows
		// result.ToString().
		foreach (PendingInviteCell cell in inviteCells)
		{
			Destroy(cell.gameObject);
		}
		inviteCells.Clear();

		invitesLabel.SetActive(false);
		inviteContainer.SetActive(false);

		User user = GameManager.Instance.userData.User;
		user.ClubManager.GetPendingInvites(
			result =>
			{
				if (result == null || result.Count == 0)
				{
					return;
				}

				invitesLabel.SetActive(true);
				inviteContainer.SetActive(true);

				foreach (ClubInvite invite in result)
				{
					var invitePrefab = Instantiate(inviteCellPref);
					invitePrefab.Initialize(invite);
					invitePrefab.gameObject.transform.SetParent(inviteContainer.transform, false);
					invitePrefab.OnAccept = AcceptClubInvite;
					invitePrefab.OnReject = RejectClubInvite;
					inviteCells.Add(invitePrefab);
				}
			},
			result => { UIManager.Instance.OpenInformationPopup("Get Invites Failed!", result.ToString()); }
		);
	}

	/// <summary>
	/// Only the first cell with a matching clubId is removed. The break right after Remove is
	/// needed, because the foreach would throw on its next step once the list has changed. Removing
	/// the last cell hides the label.
	/// </summary>
	private void RemoveInviteCell(string clubId)
	{
		foreach (PendingInviteCell cell in inviteCells)
		{
			if (cell.ClubId == clubId)
			{
				Destroy(cell.gameObject);
				inviteCells.Remove(cell);
				if (inviteCells.Count == 0)
				{
					invitesLabel.SetActive(false);
				}

				break;
			}
		}
	}

	/// <summary>
	/// On success the club manager soft-refreshes and the invite cell is removed. On failure a
	/// popup opens and the cell stays.
	/// </summary>
	private void AcceptClubInvite(string clubId)
	{
		GameManager.Instance.userData.User.ClubManager.AcceptPendingInvite(
			clubId,
			() =>
			{
				GameManager.Instance.userData.User.ClubManager.SoftRefresh();
				RemoveInviteCell(clubId);
			},
			result => { UIManager.Instance.OpenInformationPopup("Invite Accept Failed!", result.ToString()); }
		);
	}

	private void RejectClubInvite(string clubId)
	{
		GameManager.Instance.userData.User.ClubManager.RejectPendingInvite(
			clubId,
			() =>
			{
				GameManager.Instance.userData.User.ClubManager.SoftRefresh();
				RemoveInviteCell(clubId);
			},
			result => { UIManager.Instance.OpenInformationPopup("Invite Reject Failed!", result.ToString()); }
		);
	}

	///////////////////
	private bool CreateUIGames(List<string> gameIds, GameObject _container, bool _myMove, bool isLastGroup, ref int index, bool isEndedGames=false)
	{
		// Returns true if at least one cell was created. A game whose remote player has no
		// UserSummary is skipped. index counts only the cells actually created.
		bool wasCreationSuccessful = false;
		for (int i = 0; i < gameIds.Count; i++)
		{
			string gameId = gameIds[i];

			LocalGame game = GameManager.Instance.userData.currentGames[gameId];
			string friendId = game.gameSummary.RemotePlayer.UserId;
			UserSummary friendData = GameManager.Instance.userData.GetUserSummary(friendId);

			if (friendData != null)
			{
				var gamesPrefab = i == gameIds.Count - 1 ? uiGamesPrefabLastCell : uiGamesPrefab;
				UIMainPageGames uiGame = Instantiate(gamesPrefab);
				uiGame.Init(game, friendData, this, isEndedGames);
				uiGame.gameObject.transform.SetParent(_container.transform, false);
				gamesList.Add(uiGame);
				wasCreationSuccessful = true;
				index++;
			}
			else
			{
				// We're missing the summary. Don't put this on the screen yet.
			}
		}

		return wasCreationSuccessful;
	}

	/// <summary>
	/// Destroys the game cells and the single secondChampCell and campaignCell, then nulls those
	/// fields, so repeated calls do nothing extra.
	/// </summary>
	private void Clear()
	{
		for (int i = 0; i < gamesList.Count; i++)
		{
			Destroy(gamesList[i].gameObject);
		}
		gamesList.Clear();

		if (secondChampCell != null)
		{
			Destroy(secondChampCell.gameObject);
			secondChampCell = null;
		}

		if (campaignCell != null)
		{
			Destroy(campaignCell.gameObject);
			campaignCell = null;
		}

	}

	/// DEBUG BUTTONS ///

	public void DebugTestIAPs()
	{
	}

	public void DebugClearUser()
	{

	}

	public void DebugModifyDB()
	{

	}

	public void DebugModifyServer()
	{
	}

	public void DebugNukeGames()
	{
	}

	public void DebugDeleteFiles()
	{
	}

    public void DebugWipeCampaigns()
    {
    }

	public void DebugChangeBlur()
	{
	}

	public void DebugShowSpinner()
	{
	}

	public void DebugSubscribe()
	{
	}

	IEnumerator SpinnerTest()
	{
		// Requests 60 fps while the spinner shows for 4 seconds, then deactivates that request.
		var frq = new FrameRateRequest(60).Activate();

		UIManager.ShowSpinner();

		yield return new WaitForSeconds(4);

		UIManager.CloseSpinner();

		frq.Deactivate();
	}

	public void DebugWatchVid()
	{
	}

	public void DebugSetWordfinderTime()
	{
	}

	public void updateChangeDbLabel()
	{
		// The label shows the save state manager's current server name after the fixed prefix.
		changeDatabaseLabel.text = "Change DB: " + GameManager.Instance.saveStateManager.currentServerName();
	}

	public void OnStartGameWithRandomSucess(string reason)
	{
	}

	public void OnStartGameWithRandomFail(string reason)
	{
	}

	public bool isGameAlreadyLoading()
	{
		return isGameLoading;
	}

	/// <summary>
	/// An unchanged value returns early, so each spinner show is matched by one close. Example:
	/// setting true twice shows the spinner once, and one false closes it.
	/// </summary>
	public void setIsGameAlreadyLoading(bool _isGameLoading)
	{
		if (isGameLoading == _isGameLoading)
		{
			return;
		}

		isGameLoading = _isGameLoading;
		if (isGameLoading)
		{
			UIManager.ShowSpinner();
		}
		else
		{
			UIManager.CloseSpinner();
		}
	}


	/// MAIN MENU ///

	public void OnCreateGameButton()
	{
		// The branch depends on activeInHierarchy. If a parent of the button is inactive, the else
		// branch runs and shows the button again.
		if (createGameButton.activeInHierarchy)
		{
			createGameButton.SetActive(false);
			createNewGameContainer.SetActive(true);
		}
		else
		{
			createGameButton.SetActive(true);
			createNewGameContainer.SetActive(false);
		}
	}
	public void ShowNewGameContainer()
	{
		createGameButton.SetActive(false);
		createNewGameContainer.SetActive(true);
	}

	public void OnSearchUsernameButton()
	{
		createNewGameContainer.SetActive(false);
		usernameSearchElem.Show();
	}

	public void OnMatchmaking()
	{
		UIManager.ShowSpinner();
		GameManager.Instance.saveStateManager.ClaimOrMakeMatchmakingGame(
			ClaimMatchmakingSuccess,
			CreatedNewMatchMakingGame,
			() =>
			{
				UIManager.CloseSpinner();
				UIManager.Instance.OpenInformationPopup("SmartMatch", GameManager.Instance.designInformation.TooManySmartmatchesMessage, false);
			},
			MatchmakingFailureCallback
		);
	}

	public void ClaimMatchmakingSuccess(LocalGame game)
	{
		UIManager.CloseSpinner();
		UIManager.Instance.ShowWithArgs(delegate(LobbyPage page) { page.Show(game); });
	}

	public void CreatedNewMatchMakingGame()
	{
		UIManager.CloseSpinner();
		UIManager.Instance.ShowPage(MenuPages.LobbyPage);
	}

	public static void MatchmakingFailureCallback(string reason)
	{
		UIManager.CloseSpinner();
		BLLogger.LogError("Matchmaking Failure: " + reason);
	}

	public void OnSettingsButton()
	{
		UIManager.Instance.CloseIfOpenPopup(MenuPopups.MissionToastsPopup);
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnLobbyButton);
		var go = UIManager.Instance.ShowPage(MenuPages.ProfilePage);
		go.GetComponent<ProfilePage>().Open(GameManager.Instance.userData.User);
	}

	/// <summary>
	/// Edit Games Button in top right from the Games List
	/// </summary>
	public void OnEditGamesTapped()
	{
		// Only children of the ended container that carry UIMainPageGames are made deletable. The
		// edit button is then hidden.
		for (int i = 0; i < endedGamesContainer.transform.childCount; i++)
		{
			var gameObject = endedGamesContainer.transform.GetChild(i).gameObject;
			if (gameObject == null)
			{
				continue;
			}

			var uiGames = gameObject.gameObject.GetComponent<UIMainPageGames>();
			if (uiGames == null)
			{
				continue;
			}

			uiGames.SetCanDelete(true);
		}

		editEndedBtn.gameObject.SetActive(false);
	}

	// Archive a completed game
	/// Manage_State
	public void OnDeleteGame(string gameId, UIMainPageGames cell)
	{
		UIManager.ShowSpinner();
		// Change callbacks are removed before the archive request and registered again in both
		// failure paths, so a failed delete leaves the game's registration as it was.
		GameManager.Instance.userData.UnregisterForGameChangesCallbacks(gameId);

		AnalyticsManager.Instance.TrackArchiveMatch(GameManager.Instance.userData.GetGameSummary(gameId), false);

		GameManager.Instance.saveStateManager.FirebaseDatabaseManager.ArchiveGame(gameId, () =>
		{
			UIManager.CloseSpinner();
			// The cell is detached before Destroy because Destroy is deferred to the end of the
			// frame. Still attached, it would be counted by the childCount check that decides
			// whether the ended group stays visible.
			cell.transform.SetParent(null);
			GameManager.Instance.userData.OnGameDeleted(gameId);
			gamesList.Remove(cell);

			Destroy(cell.gameObject);

			SetActiveMove(endedGamesLabel, endedGamesContainer, endedGamesContainer.transform.childCount > 0);
		},
		fail =>
		{
			UIManager.CloseSpinner();
			GameManager.Instance.userData.RegisterForGameChangesCallbacks(gameId);
			UIManager.Instance.OpenInformationPopup("Can't delete!", fail.ToString());
		},
		error =>
		{
			UIManager.CloseSpinner();
			GameManager.Instance.userData.RegisterForGameChangesCallbacks(gameId);
			UIManager.Instance.OpenInformationPopup("Failed to delete!", error);
		});
	}

	public void OnRejectGame(string gameId)
	{
		UIManager.ShowSpinner();

		AnalyticsManager.Instance.TrackRejectMatch(GameManager.Instance.userData.GetGameSummary(gameId));
											
		// On success the first cell with this game id is destroyed and removed. The break is
		// needed because gamesList changes inside its own foreach. Failure and error each close
		// the spinner and show a popup.
		FirebaseFunctionsManager.RejectGame(
			gameId,
			GameManager.Instance.userData.User.DisplayName,
			() =>
			{
				UIManager.CloseSpinner();
				foreach (var game in gamesList)
				{
					if (game.GetGameId() == gameId)
					{
						Destroy(game.gameObject);
						gamesList.Remove(game);
						break;
					}
				}
			},
			fail =>
			{
				UIManager.CloseSpinner();
				UIManager.Instance.OpenInformationPopup("Can't reject!", fail.ToString());
			},
			error =>
			{
				UIManager.CloseSpinner();
				UIManager.Instance.OpenInformationPopup("Failed to reject!", error);
			},
			3
		);
	}

	public void RefreshDetailsIndicators(string gameId)
	{
		// Stops at the first cell with the id.
		foreach (UIMainPageGames game in gamesList)
		{
			if (game.GetGameId() == gameId)
			{
				game.UpdateHasDetails();
				return;
			}
		}
	}

	public void UpdateNudgeButtons()
	{
		foreach (UIMainPageGames game in gamesList)
		{
			game.UpdateNudgeButton();
		}
	}

	/// <summary>
	/// Called from the empty games list after Auth
	/// </summary>
	private void DoAssignStarterChamp()
	{
		// Does nothing while the FTUE popup is open. HasSeenFtueFlow is set before the popup,
		// which stops Show from starting this flow again. The flag is not saved here.
		var user = GameManager.Instance.userData.User;

		if (UIManager.Instance.IsPopupActive(MenuPopups.FtuePopup))
		{
			return;
		}

		GameManager.Instance.userData.User.HasSeenFtueFlow = true;

		var starterChampPopup = UIManager.Instance.ShowPopup(MenuPopups.StarterChampPopup).GetComponent<StarterChampPopup>();
		starterChampPopup.Init();
	}

	public void DoStartFtueSlides()
	{
		// When the slides finish, the campaign FTUE starts.
		var ftueSlideData = FtueSlideDataManager.Instance.GetSlideForId("ftueCampaign");
		var popup = UIManager.Instance.ShowPopup(MenuPopups.FtuePopup).GetComponent<FtueSlidePopup>();
		popup.Init(ftueSlideData, () =>	DoStartCampaignFTUE());
	}

	public void DoStartCampaignFTUE()
	{
		// Runs only when a campaign is eligible. The popup's button opens story mode with id 4,
		// tracked as "FTUE", slides the champ out and closes the popup.
		if (GameManager.Instance.userData.User.campaignProgress.GetNextEligibleCampaign() != null)
		{
			var popup = UIManager.Instance.ShowPopup(MenuPopups.TutorialHelpWithChampPopup).GetComponent<TutorialHelpPopup>();
			popup.InitSingleButton(new List<string>{ GameManager.Instance.designInformation.FtueCampaignText }, () => {
				OnStoryModeButton(4);
				ftueChampAnimator.Play("SlideOut");
				UIManager.Instance.CloseIfOpenPopup(MenuPopups.TutorialHelpWithChampPopup);
			});
		}
	}

	/// <summary>
	/// FtueGameText is indexed by GamesFtueNumGamesStarted, so callers must keep that count below
	/// FtueGameText.Count, as OnTransitionInIsFinished does. Accepting sends the 1-based game
	/// number to analytics: with 0 games started it sends 1.
	/// </summary>
	public static void DoStartGamesFTUEFlow()
	{
		var popup = UIManager.Instance.ShowPopup(MenuPopups.TutorialHelpWithChampPopup).GetComponent<TutorialHelpPopup>();

		popup.InitMultiButton(
			GameManager.Instance.designInformation.FtueGameText[GameManager.Instance.userData.User.GamesFtueNumGamesStarted].Item2,
			() =>
			{
				var user = GameManager.Instance.userData.User;
				AnalyticsManager.Instance.TrackAcceptTutorialSmartmatch(user, user.GamesFtueNumGamesStarted + 1);

				UIManager.Instance.CloseIfOpenPopup(MenuPopups.TutorialHelpWithChampPopup);

				UIManager.ShowSpinner();

				GameManager.Instance.saveStateManager.ClaimOrMakeMatchmakingGame(
					// Claimed an existing game
					(LocalGame game) =>
					{
						// Both success paths put the owned starter champ's default skin on the
						// local player and mark that champ as recently selected before starting.
						// The started count is raised by OnGamesFtueGameStarted only after the
						// start call is made.
						var owned = GameManager.Instance.userData.User.GetAnyOwnedStarterChamp();
						game.gameDetail.LocalPlayer.SetSkin(owned.DefaultSkin);
						GameManager.Instance.userData.User.MarkChampRecentlySelected(owned);

						GameStarter.Instance.StartGame(
							game,
							() => { },
							() => UIManager.Instance.OpenInformationPopup("Error", "There was an error (5) creating your game. Please try again.")
						);

						GameManager.Instance.userData.User.OnGamesFtueGameStarted();
					},
					// Created a new game
					() =>
					{
						var owned = GameManager.Instance.userData.User.GetAnyOwnedStarterChamp();
						GameManager.Instance.userData.pendingGame.LocalPlayer.SetSkin(owned.DefaultSkin);
						GameManager.Instance.userData.User.MarkChampRecentlySelected(owned);

						GameStarter.Instance.StartPendingGame(
							() => { },
							() => UIManager.Instance.OpenInformationPopup("Error", "There was an error (6) creating your game. Please try again.")
						);

						GameManager.Instance.userData.User.OnGamesFtueGameStarted();
					},
					() =>
					{
						UIManager.CloseSpinner();
						UIManager.Instance.OpenInformationPopup("SmartMatch", GameManager.Instance.designInformation.TooManySmartmatchesMessage, false);
					},
					MatchmakingFailureCallback
				);
			},
			() =>
			{
				// Declining ends the whole games FTUE at once and saves the user.
				var user = GameManager.Instance.userData.User;
				AnalyticsManager.Instance.TrackRejectTutorialSmartmatch(user, user.GamesFtueNumGamesStarted + 1);

				// Skip the games ftue
				UIManager.Instance.CloseIfOpenPopup(MenuPopups.TutorialHelpWithChampPopup);
				GameManager.Instance.userData.User.OnGamesFtueComplete();
				GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, () => { } );
			}
		);



	}

	private IEnumerator CreateFtueGamesEnded()
	{
		// The champ's skin is set only when the user owns a champ.
		Champ owned = GameManager.Instance.userData.User.GetAnyOwnedChamp();
		if (owned != null)
		{
			ftueChamp.SetSkin(owned.DefaultSkin);
		}

		// The popup is set up first. The coroutine then waits for the SlideIn animation on
		// ftueChampAnimator before advancing the popup with ShowNext.
		TutorialHelpPopup popup = UIManager.Instance.ShowPopup(MenuPopups.TutorialHelpPopup).GetComponent<TutorialHelpPopup>();
		popup.InitSingleButton(new List<string> { GameManager.Instance.designInformation.FtueGameEndText }, () => {
			UIManager.Instance.CloseIfOpenPopup(MenuPopups.TutorialHelpPopup);
			ftueChampAnimator.Play("SlideOut");
		});

		yield return new PlayAndWaitForAnimation(ftueChampAnimator, "SlideIn");

		popup.ShowNext();
	}
}
