/*
 * Runs the screen for a two-player tile word game, keeping labels, board, rack, power buttons and
 * popups in step with the current game in the user data. Show subscribes to event-manager
 * callbacks that Hide removes, then picks one of three paths: the rejected view, the first-view
 * intro animation, or a plain refresh. RefreshUI is the hub. It adopts a newer Game object while
 * keeping local tile placements, redraws every panel, then plays unseen queued animations or
 * starts the next turn. The currentAnimationState field gates refreshes, move animations and
 * level-up modals. Any path that leaves NoAnimation has to set it back, or RefreshUI keeps
 * returning early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/* InGamePage : MenuPage
 * This is the screen that is active while the user is actively playing a game.
 */

public class InGamePage : MenuPage
{

	/// <summary>
	/// Most labels and states come in a Selected and a NotSelected copy. Both copies get the same
	/// text, so whichever one RefreshUI activates for the player whose turn it is already shows
	/// current values.
	/// </summary>
	[SerializeField] protected Text leftPlayerNameSelected;
	[SerializeField] protected Text leftPlayerNameNotSelected;
	[SerializeField] protected Text leftPlayerScoreSelected;
	[SerializeField] protected Text leftPlayerScoreNotSelected;
	[SerializeField] private Text leftPlayerChampLevel; // This animates as part of the ChampLevelController.
	[SerializeField] private Image leftPlayerChampLevelBG;
	[SerializeField] private ProgressBarController leftPlayerChampLevelController;
	[SerializeField] protected Text rightPlayerNameSelected;
	[SerializeField] protected Text rightPlayerNameNotSelected;
	/// <summary>
	/// Shown in place of the right-side name labels while the remote player is a matchmaking
	/// placeholder. UpdateWatchingStatusUI null-checks only MatchmakingNameSelected and then
	/// toggles both objects, so the two are expected to be assigned together.
	/// </summary>
	[SerializeField] private GameObject MatchmakingNameSelected;
	[SerializeField] private GameObject MatchmakingNameNotSelected;
	/// <summary>
	/// Online-styled copies of the opponent's name. They replace the plain labels only when no
	/// profile picture is showing and the opponent is online but not watching.
	/// </summary>
	[SerializeField] private Text rightPlayerNameOnlineSelected;
	[SerializeField] private Text rightPlayerNameOnlineNotSelected;
	[SerializeField] protected Text rightPlayerScoreSelected;
	[SerializeField] protected Text rightPlayerScoreNotSelected;
	[SerializeField] private GameObject rightPlayerChampXpIcon;
	[SerializeField] private Text rightPlayerChampLevel;
	[SerializeField] private GameObject leftPlayerTurnInd;
	[SerializeField] private GameObject rightPlayerTurnInd;
	[SerializeField] private GameObject leftPlayerSky;
	[SerializeField] private GameObject rightPlayerSky;
	[SerializeField] private GameObject leftPlayerGlow;
	[SerializeField] private GameObject rightPlayerGlow;
	[SerializeField] public Button optionsButton;
	[SerializeField] private Button undoButton;
	[SerializeField] private Button chatButton;
	[SerializeField] private Image undoImg;
	[SerializeField] private Sprite undoSprite;
	[SerializeField] private Sprite shuffleSprite;
	/// <summary>
	/// UpdatePlayButton and ForcePlayAsNextGameButton first switch off normalPlay, correctWordPlay,
	/// nextGamePlay and nextGamePlayDisabled, then switch on exactly one of them. correctWordPlay
	/// is the one shown for a legal proposed move, and the input scrim also toggles its
	/// interactable flag.
	/// </summary>
	[SerializeField] protected GameObject normalPlay;
	[SerializeField] protected Button correctWordPlay;
	[SerializeField] private GameObject nextGamePlay;
	[SerializeField] private GameObject nextGamePlayDisabled;
	[SerializeField] private Text lastMoveText;
	[SerializeField] private Text lastMoveTextBad;
	[SerializeField] private Image playerActivityBgSmall;
	[SerializeField] private Image playerActivityBgSmallBad;
	[SerializeField] private Image playerActivityBgLarge;
	[SerializeField] private Image playerActivityShadow;
	[SerializeField] private Image playerActivityShadowBad;
	[SerializeField] private ScrollRect activityLogScrollView;
	[SerializeField] private GameObject activityLogContainer;
	[SerializeField] private Text activityLogPrefab;
	[SerializeField] private Text activityLogLastMsg;
	[SerializeField] public List<GameObject> BoardOcclusers;
	[SerializeField] private GameObject unreadMsgContainer;
	[SerializeField] private Text unreadMsgText;

	[Header("Champs Info")] 
	[SerializeField] private ChampSprite leftPlayerChamp;
	[SerializeField] private GameObject leftPlayerSelectedState;
	[SerializeField] private GameObject leftPlayerNotSelectedState;
	[SerializeField] private GameObject rightPlayerSelectedState;
	[SerializeField] private GameObject rightPlayerNotSelectedState;

	/// <summary>
	/// The three mySide and three theirSide buttons both display the local player's powers and pass
	/// global numbers 1 to 3. The opponentPower buttons display the remote player's powers with
	/// global numbers 4 to 6. ShowDialog keys its open/close toggle on that global number.
	/// </summary>
	[SerializeField] protected UIPowerButtonDragDrop mySideSelectedpower1;
	[SerializeField] protected UIPowerButtonDragDrop mySideSelectedpower2;
	[SerializeField] protected UIPowerButtonDragDrop mySideSelectedpower3;
	
	[SerializeField] private UIPowerButtonDragDrop theirSideSelectedpower1;
	[SerializeField] private UIPowerButtonDragDrop theirSideSelectedpower2;
	[SerializeField] private UIPowerButtonDragDrop theirSideSelectedpower3;
	
	[SerializeField] private UIPowerButton opponentPower1;
	[SerializeField] private UIPowerButton opponentPower2;
	[SerializeField] private UIPowerButton opponentPower3;
	
	/// <summary>
	/// The scrim's active state doubles as the input-lock flag. ActivateInputScrim turns it on and
	/// disables the play, options and undo buttons, and IsEmoteScrim reads it so ShowAnimAction can
	/// leave the lock as it found it.
	/// </summary>
	[SerializeField] private GameObject emoteScrim;
	[SerializeField] private CanvasGroup leftBubbleBackground;
	[SerializeField] private CanvasGroup rightBubbleBackground;
	[SerializeField] private CanvasGroup toastBackground;
	[SerializeField] private CanvasGroup toastIconBackground;
	[SerializeField] private Image toastPowerIcon;
	[SerializeField] private Image toastPowerBackground;
	/// <summary>
	/// Indexed by power number in ShowAnimAction. A power number at or past the list's count leaves
	/// whatever sprite was shown last.
	/// </summary>
	[SerializeField] private List<Sprite> toastPowerBackgroundSprites;
	[SerializeField] private List<Text> toastMessages;
	[SerializeField] private ChampSprite rightPlayerChamp;

	[SerializeField] private GameObject emoteDialog;
	[SerializeField] private GameObject emoteOptionsContainer;
	[SerializeField] private UIEmoteButton emoteOptionPrefab;
	[SerializeField] private Image emoteLeftChamp;
	
	[SerializeField] private Image powerDialog;
	[SerializeField] private Text powerDialogTitle;
	[SerializeField] private Text powerDialogDescription;
	
	[SerializeField] private Text tilesRemainingText;
	[SerializeField] private Text tilesRemainingEmptyText;
	[SerializeField] private ProgressBarController tilesProgressBar;
	
	[SerializeField] private GameObject upOverlay;
	[SerializeField] private GameObject downOverlay;
	[SerializeField] private GameObject missionsBadge;

	[SerializeField] private GameObject onlineStatusProfilePic;
	[SerializeField] private GameObject onlineStatusNoProfilePic;
	[SerializeField] private GameObject watchingProfilePic;
	[SerializeField] private GameObject watchingNoProfilePic;
	
	[SerializeField] private GameObject mySide;
	[SerializeField] protected GameObject theirSide;
	[SerializeField] private GameObject rackStartGroove;

	[SerializeField] private Text scoreDooberText;
	[SerializeField] private GameObject scoreDoober;

	[SerializeField] private GameObject footer; // To be used for power champ anim transitions
	[SerializeField] private ChampSprite powerChamp;
	[SerializeField] private RectTransform powerChampContainer; // Keep for position reference.

	[SerializeField] private GameObject nemoBubble;

	[SerializeField] private GameObject remotePlayerProfileTileCircle;
	[SerializeField] private Image remoteProfileIcon;

	[SerializeField] private GameObject MatchmakingChampImage;

	[SerializeField] private GameObject EmptyBoard;

	[SerializeField] private GameObject howToPlayButton;

	[SerializeField] private GameObject botButton;

	/// <summary>
	/// RefreshTurnUI keeps exactly one of these three counters active, chosen by how many rounds
	/// are left, and writes the same number into all three texts.
	/// </summary>
	[SerializeField] private GameObject turnsLeftShort;
	[SerializeField] private GameObject turnsLeftMedium;
	[SerializeField] private GameObject turnsLeftLong;
	[SerializeField] private Text turnNumberShort;
	[SerializeField] private Text turnNumberMedium;
	[SerializeField] private Text turnNumberLong;

	/// <summary>
	/// Used only for a campaign AI opponent, with one of the three borders shown according to the
	/// AI's difficulty value.
	/// </summary>
	[SerializeField] private Image soloModeOpponent;
	[SerializeField] private Image soloModeOpponentBorderEasy;
	[SerializeField] private Image soloModeOpponentBorderMedium;
	[SerializeField] private Image soloModeOpponentBorderHard;
	[SerializeField] private GameObject soloModeCameraLowerBound;

	[Header("Debug Info")]
	[SerializeField] private Text cheatText;
	[SerializeField] private Button cheatButton;

	[SerializeField] private Animator animator;
	public Text gameIdText;
	public Text localUserId;
	public Text remoteUserId;

	/// <summary>
	/// -1 while no power description dialog is open. Otherwise it holds the global power number (1
	/// to 6) of the button whose dialog is showing, so a second tap on that button closes it.
	/// </summary>
	private int dialogNumber;
	private OptionsPopup optionsPopup;
	/// <summary>
	/// Entries instantiated for the scrolling log. RefreshMoveLogUI destroys and rebuilds them on
	/// every refresh rather than updating them in place.
	/// </summary>
	private List<Text> moveLogText = new List<Text>();
	private List<UIEmoteButton> emoteButtons = new List<UIEmoteButton>();

	/// <summary>
	/// ShowMoveAnimation takes no parameter and reads this field instead, so each caller sets it
	/// just before starting that coroutine and clears it afterwards.
	/// </summary>
	private Move currentMoveBeingDisplayed;
	/// <summary>
	/// Set only by UpdateCanUndo. When true the undo button takes back placed tiles; when false it
	/// shuffles the rack. GoToNextGame and GoToMenuState run the undo first while it is true, so
	/// nothing stays placed on a board being left.
	/// </summary>
	private bool canUndo;
	/// <summary>
	/// Pending request for the game-over popup. It is cleared once the popup has actually been
	/// shown after the page's transition-in finished.
	/// </summary>
	private bool shouldShowGameOver;
	/// <summary>
	/// Raised by SetupFirstViewUI for the first started game and consumed once by RefreshUI, which
	/// then starts PromptFtuePlay.
	/// </summary>
	private bool ShowGamesFtuePlayPrompt;

	public Animator GetAnimator()
	{
		return animator;
	}

	public virtual bool IsEmoteScrim {
		get {
			return emoteScrim.activeSelf;
		}
	}
	
	/// <summary>
	/// The Game object the UI was last drawn from. RefreshUI and the setup methods compare it by
	/// reference with currentPlayingGame. A different object means the data was reloaded, and
	/// UpdateVariablesToNewGameObject must carry local state across.
	/// </summary>
	protected Game lastRefreshedGame;

	#region "animation state"

	/// <summary>
	/// Any value other than NoAnimation makes RefreshUI, ShowAnimQueue and CanShowLevelupModal back
	/// off. PendingAnimation is set when an animation has been decided on but not started: after a
	/// move is submitted, or just before ShowAnimations runs. SetAnimateMove accepts it as well as
	/// NoAnimation.
	/// </summary>
	public enum AnimationState
	{
		NoAnimation = 0,
		PendingAnimation = 1,
		StartGameAnimation = 2,
		DialogueAnimation = 3,
		UserMoveAnimation = 4,
		OpponentMoveAnimation = 5,
		PowerStepAnimation = 6
	};

	protected AnimationState currentAnimationState = AnimationState.NoAnimation;

	#endregion

	#region "public functions"

	public Game GetLastRefreshedGame()
	{
		return lastRefreshedGame;
	}

	public Text GetLocalScoreLabel()
	{
		return leftPlayerScoreSelected;
	}

	public RectTransform GetPowerChampContainer()
	{
		return powerChampContainer;
	}

	public RectTransform GetPowerChampRect() {
		return powerChamp.GetComponent<RectTransform>();
	}
	
	public ChampSprite GetPowerChamp() {
		return powerChamp;
	}

	/// <summary>
	/// A request that arrives while another animation is running is dropped rather than queued.
	/// </summary>
	public void SetAnimateMove(Move move)
	{
		if(currentAnimationState != AnimationState.PendingAnimation && currentAnimationState != AnimationState.NoAnimation)
			return;
			
		StartCoroutine(RunPlayerAnimation(move));
	}
	
	/// <summary>
	/// Locks input and asks for 60 frames per second for the whole animation. The state is set to
	/// UserMoveAnimation before ShowMoveAnimation because AnimateNormalMove and FlyupWordPoints
	/// branch on it to pick the local reveal and timing. The final RefreshUI only does work because
	/// the state has just been set back to NoAnimation.
	/// </summary>
	private IEnumerator RunPlayerAnimation(Move move) {
		ActivateInputScrim();
		FrameRateRequest frq = new FrameRateRequest(60).Activate();
		
		currentMoveBeingDisplayed = move;
		currentAnimationState = AnimationState.UserMoveAnimation;
		UpdatePlayButton(lastRefreshedGame);
			
		yield return StartCoroutine(ShowMoveAnimation());
		
		currentAnimationState = AnimationState.NoAnimation;
		currentMoveBeingDisplayed = null;
		frq.Deactivate();
		DeactivateInputScrim();
		RefreshUI();
	}

	/// <summary>
	/// Item1 of QueuedMove is compared with Epoch.CurrentMillsecond, so it holds a time in
	/// milliseconds. Once that time has passed, Item2 is applied and saved, and the UI is refreshed
	/// from the save callback. Nothing happens while there is no game or no queued move.
	/// </summary>
	public void CheckForQueuedMove() {
		// Check to see if a move has been queued, and whether the queued time has passed
		if (lastRefreshedGame != null && lastRefreshedGame.QueuedMove != null && lastRefreshedGame.QueuedMove.Item1 < Epoch.CurrentMillsecond()) {
			Move move = lastRefreshedGame.QueuedMove.Item2;
			GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, lastRefreshedGame, () => RefreshUI());
		}
	}

	/// <summary>
	/// Level-up modals wait until no intro, dialogue, move or power step animation is in progress.
	/// </summary>
	public override bool CanShowLevelupModal() {
		return (currentAnimationState == AnimationState.NoAnimation);
	}

	#endregion

	#region "init functions"

	/// <summary>
	/// Shows the page for currentPlayingGame. powerVisuals and lastRefreshedGame are set before
	/// base.Show and before any refresh runs, since the refresh and power handlers use both.
	/// hasSeenGame is flipped here, so the intro plays only the first time a given game object is
	/// shown. For an AI opponent, game-change callbacks for that game id are unregistered.
	/// </summary>
	public override void Show()
	{
		if(botButton)
			botButton.SetActive(GameManager.Instance.userData.User.CanBot);
		UIManager.CloseSpinner();
		UIManager.Instance.ResumeObjectiveToasts();

		Game game = GameManager.Instance.userData.currentPlayingGame;
		game.LocalPlayer.UpdateUsername();
		powerVisuals = new PowerVisualRunner(this);
		lastRefreshedGame = GameManager.Instance.userData.currentPlayingGame;

		if (lastRefreshedGame != null  && !lastRefreshedGame.hasSeenGame) {
			currentAnimationState = AnimationState.StartGameAnimation;
			lastRefreshedGame.hasSeenGame = true;
		} else {
			currentAnimationState = AnimationState.NoAnimation;
		}
			
		if (lastRefreshedGame.RemotePlayer.IsAI)
		{
			GameManager.Instance.userData.UnregisterForGameChangesCallbacks(lastRefreshedGame.GameId);
		}

		base.Show();

		// Every handler added here is removed in Hide. A page shown again without Hide in between
		// would receive each event twice.
		GameManager.Instance.eventManager.RefreshCurrentGames += RefreshUI;
		GameManager.Instance.eventManager.OnBlankLetterSelected += OnBlankLetterSelected;
		GameManager.Instance.eventManager.OnPowerActivated += OnPowerActivated;
		GameManager.Instance.eventManager.OnPowerCompleted += OnPowerCompleted;
		GameManager.Instance.eventManager.OnNextPowerStep += OnNextPowerStep;
		GameManager.Instance.eventManager.OnPreviousPowerStep += OnPreviousPowerStep;
		GameManager.Instance.eventManager.OnJumpToPowerStep += OnJumpToPowerStep;
		GameManager.Instance.eventManager.OnScreenResolutionChange += SetCameraViewport;

		dialogNumber = -1;

		// The rack camera is on only while this page is up. Hide turns it off, and so does the
		// emote dialog while it is open.
		BoardMechanic.Instance.boardVisualCreation.BoardRack.RackCam().gameObject.SetActive(true);

		SetupEmoteDialog();

		// The board camera viewport depends on where the header and activity bar sit on screen. It
		// is set here and again on every resolution change through OnScreenResolutionChange.
		SetCameraViewport();
		BoardMechanic.Instance.boardVisualCreation.BoardRack.ConformToScreenSpace();
		
		// Register to be able to get XP Doobers
		DooberReceiver rec = GetComponent<DooberReceiver>();
		// Any doober that reaches this page updates the champ meter with animation. ChampXP
		// doobers also play the DooberCollect pulse on the meter.
		if (rec != null)
			rec.OnDooberReceived = (doober) => 
			{
				if (doober.item.Type == "ChampXP")
					StartCoroutine(DooberCollect());

				// Animate the meter as the xp get awarded.
				UpdateLeftPlayerChampMeter(true);
			};

		// Hide all champXP meter ui.
		leftPlayerChampLevelController.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);

		// Exactly one setup path runs. These are the rejected view, the first-view intro (which
		// ends by calling RefreshUI itself), or SetPlayersInfo, which refreshes straight away.
		if (lastRefreshedGame.WinLossStatus == "Rejected") {
			SetupRejectedUI();
		} else if (currentAnimationState == AnimationState.StartGameAnimation) {
			SetupFirstViewUI();
			
			// Campaign games record the level start and send the analytics event only on this
			// first view.
			if (game.GameStartMode == GameStartMode.Campaign) {
				RefreshTurnUI();
				CampaignProgressManager campaignProgress = GameManager.Instance.userData.User.campaignProgress;
				campaignProgress.OnStartCampaignLevel(game.GameId); // updates the game being played, and save state
				AnalyticsManager.Instance.TrackSoloMapNodeStarted(campaignProgress.ActiveCampaign, campaignProgress.CampaignLevelBeingPlayed, game);
			}
		} else {
			SetPlayersInfo();
		}
		
		// EmptyBoard covers the board while the page is not showing a game. GoToMenuState and
		// OnTransitionOutIsStarted turn it back on.
		EmptyBoard.SetActive(false);
		
		if (game.GameStartMode == GameStartMode.Campaign) {
			chatButton.gameObject.SetActive(false);
		}
	}

	public override void Hide()
	{
		// OnLevelupClosed is removed below as well, because RefreshUI may have subscribed it while
		// waiting for a level-up popup to close.
		base.Hide();
		
		BoardMechanic.Instance.boardVisualCreation.BoardRack.RackCam().gameObject.SetActive(false);
		// Remove the rack. This removes the gravitation reference to the game object, so the page can be GC'ed.
		BoardMechanic.Instance.boardVisualCreation.BoardRack.ClearRack();
		
		// Unregister any potential delegates.
		GameManager.Instance.eventManager.RefreshCurrentGames -= RefreshUI;
		GameManager.Instance.eventManager.OnBlankLetterSelected -= OnBlankLetterSelected;
		GameManager.Instance.eventManager.OnPowerActivated -= OnPowerActivated;
		GameManager.Instance.eventManager.OnPowerCompleted -= OnPowerCompleted;
		GameManager.Instance.eventManager.OnNextPowerStep -= OnNextPowerStep;
		GameManager.Instance.eventManager.OnPreviousPowerStep -= OnPreviousPowerStep;
		GameManager.Instance.eventManager.OnJumpToPowerStep -= OnJumpToPowerStep;
		GameManager.Instance.eventManager.OnScreenResolutionChange -= SetCameraViewport;
		GameManager.Instance.eventManager.OnLevelupClosed -= ShowFtuePopupWhenLevelupClosed;

		UIManager.Instance.ResumeObjectiveToasts();
	}

	/// <summary>
	/// Choosing a blank's letter can change whether the proposed move is legal and whether there is
	/// anything to undo, so both are recomputed.
	/// </summary>
	private void OnBlankLetterSelected(LetterTile tile)
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		UpdatePlayButton(game);
		UpdateCanUndo(game);
	}

	#endregion

	#region "move and score handling"

	/// <summary>
	/// Doubles as the next-game button. When a move is already being submitted, it is not the local
	/// player's turn, or the game is over, it moves on to the next game instead. Otherwise a legal
	/// proposed move is submitted. An illegal one produces an error popup, or just a sound if no
	/// message is configured.
	/// </summary>
	public virtual void OnEndTurn()
	{
		CloseDetailDialog();
		Game game = GameManager.Instance.userData.currentPlayingGame;

		if (!GameManager.Instance.saveStateManager.IsSumbittingMove() && game.CurrentPlayer.IsLocalPlayer && !game.IsGameOver)
		{
			MoveSummary summary = game.CurrentPlayer.GetProposedMove().getMoveSummary();
			if (summary.isLegalMove)
			{
				game.LocalPlayer.AddFriend(game.RemotePlayer.UserId);
				NormalMove move = game.GetProposedMove(game.CurrentPlayer);

				if (move != null)
				{
					// RefreshUI returns early while the state is PendingAnimation, so the save
					// callback's refresh does not redraw the board before the move is shown.
					// SetAnimateMove accepts this state, and RunPlayerAnimation sets it back to
					// NoAnimation. The play button is swapped for the next-game button at once so
					// the move cannot be submitted twice.
					currentAnimationState = AnimationState.PendingAnimation;
					ForcePlayAsNextGameButton();
					
					// The game id is captured so the save callback can tell whether the user has
					// since switched to another game. In that case only a refresh runs, without
					// the turn-ended sound and events.
					string currentId = game.GameId;

					GameManager.Instance.saveStateManager.ApplyMoveAndSave(move, game, () =>
					{
						if(GameManager.Instance.userData.currentPlayingGame != null && GameManager.Instance.userData.currentPlayingGame.GameId == currentId)
						{
							SoundManager.PlaySoundForTrigger(SoundEffectTrigger.SubmitWord);
							GameManager.Instance.eventManager.OnTurnEnded.Invoke();
							BoardMechanic.Instance.OnTurnPlayed();
							UIManager.Instance.DoIfActive<InGamePage>(page => {page.RefreshUI(); page.MoveWasPlayed();});
						}
						else
						{
							UIManager.Instance.DoIfActive<InGamePage>(page => {page.RefreshUI();});
						}
					});
				}
			}
			else
			{
				// Builds the popup text. For incorrect words ["QZX", "CATZ"] the loop yields "qzx
				// + catz" and the message "qzx + catz are not valid words!"; one word gives "...
				// is not a valid word!". Other statuses are looked up by their enum name in
				// MoveErrorPopupMessages.
				string errorMessage = null;
				if (summary.moveStatus == MoveStatus.NotLegalWords)
				{
					string words = string.Empty;
					for (int i = 0; i < summary.incorrectWords.Count; i++)
					{
						words += (i < (summary.incorrectWords.Count - 1)) ? summary.incorrectWords[i].ToLower() + " + " : summary.incorrectWords[i].ToLower();
					}
					errorMessage = (summary.incorrectWords.Count > 1) ? words + " are not valid words!" : words + " is not a valid word!";
				}
				else if (GameManager.Instance.designInformation.MoveErrorPopupMessages.ContainsKey(summary.moveStatus.ToString()))
				{
					errorMessage = GameManager.Instance.designInformation.MoveErrorPopupMessages[summary.moveStatus.ToString()];
				}
				
				if (!string.IsNullOrEmpty(errorMessage))
				{
					UIManager.Instance.OpenInformationPopup("Invalid Move", errorMessage);
				}
				else
				{
					SoundManager.PlaySoundForTrigger(SoundEffectTrigger.SubmitInvalidWord);
				}
			}
		} else {
			SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ButtonPress);
			GoToNextGame();
		}
	}
	
	/// <summary>
	/// Placed tiles are undone before leaving so they return to the rack of the game being left.
	/// The state change carries the next game's id. With no next game this behaves like the back
	/// button.
	/// </summary>
	public void GoToNextGame() {
		if (GameManager.Instance.userData.HasNextGame())
		{
			// Undo all the actions
			if(canUndo)
				OnUndoButton();
			
			LocalGame nextGame = GameManager.Instance.userData.GetNextGame();
			UIManager.ShowSpinner();
			GameManager.Instance.stateMachine.ChangeState(GameStates.InGame, new Dictionary<string, object>()	{ {"gameId", nextGame.gameId} } );
		}
		else
		{
			OnBackButton();
		}
	}

	public void MoveWasPlayed()
	{
	}

	public void OnChatPage()
	{
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnChatButton);
		UIManager.Instance.ShowPage(MenuPages.UserChatPage);
		AnalyticsManager.Instance.TrackChatButtonTapped(GameManager.Instance.userData.currentPlayingGame);
	}

	/// <summary>
	/// menuParams is passed through unchanged; OnBackButton passes null.
	/// </summary>
	public void GoToMenuState(Dictionary<string, object> menuParams) {
		CloseDetailDialog();
		if (canUndo){
			OnUndoButton();
		}

		EmptyBoard.SetActive(true);
		GameManager.Instance.stateMachine.ChangeState(GameStates.Menu, menuParams);
	}
	
	/// <summary>
	/// If an interstitial is due, it is shown after the state change has been requested. The next
	/// one is loaded when it finishes, whether or not it succeeded.
	/// </summary>
	public virtual void OnBackButton()
	{
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ButtonPress);
		GoToMenuState(null);

		if (AdsManager.Instance.ShouldShowInterstitial()) {
			AdsManager.Instance.ShowInterstitialAd((bool success) => {
				AdsManager.Instance.LoadInterstitialAd();
			});
		}
	}

	#endregion

	#region "refresh ui"

	/// <summary>
	/// A null label is skipped. With ShowDebugInfo off the label is cleared rather than left with
	/// stale text.
	/// </summary>
	private void showDebugText(Text text, string message)
	{
		if (text != null)
		{
			if(GameManager.Instance.designInformation.ShowDebugInfo)
			{
				text.text = message;
			}
			else
			{
				text.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Watching takes priority over online, so a watching opponent shows only the watching marker.
	/// Two layouts exist: one where the markers sit on the profile picture and one without it,
	/// chosen by whether remotePlayerProfileTileCircle is active. Campaign games and a missing game
	/// leave the markers alone.
	/// </summary>
	public void UpdateWatchingStatusUI() {
		Game game = GameManager.Instance.userData.currentPlayingGame;
		if (game == null || game.GameStartMode == GameStartMode.Campaign) {
			return;
		}
		bool isRemoteUserWatching = GameManager.Instance.userData.IsRemoteUserWatchingGame(game);
		bool isRemoteUserOnline = GameManager.Instance.userData.IsRemoteUserOnline(game);

		bool showOnline = isRemoteUserOnline && !isRemoteUserWatching;
		bool showWatching = isRemoteUserWatching;

		// If we're showing the remote user's icon, then we need to show the online and watching status
		if (remotePlayerProfileTileCircle != null && remotePlayerProfileTileCircle.gameObject.activeSelf == true) {
			if (onlineStatusProfilePic != null) {
				onlineStatusProfilePic.gameObject.SetActive(showOnline);
				onlineStatusNoProfilePic.gameObject.SetActive(false);
				watchingProfilePic.gameObject.SetActive(showWatching);
				watchingNoProfilePic.gameObject.SetActive(false);
			}
			
			if (MatchmakingNameSelected != null && game.RemotePlayer.IsMatchmakingPlaceholderUser()) {
				MatchmakingNameSelected.SetActive(true);
				MatchmakingNameNotSelected.SetActive(true);
				rightPlayerNameSelected.gameObject.SetActive(false);
				rightPlayerNameNotSelected.gameObject.SetActive(false);
				rightPlayerNameOnlineSelected.gameObject.SetActive(false);
				rightPlayerNameOnlineNotSelected.gameObject.SetActive(false);
			} else {
				if (MatchmakingNameSelected != null) {
					MatchmakingNameSelected.SetActive(false);
					MatchmakingNameNotSelected.SetActive(false);
				}
				rightPlayerNameSelected.gameObject.SetActive(true);
				rightPlayerNameNotSelected.gameObject.SetActive(true);
				rightPlayerNameOnlineSelected.gameObject.SetActive(false);
				rightPlayerNameOnlineNotSelected.gameObject.SetActive(false);
			}
		} else {
			if (onlineStatusProfilePic != null) {
				onlineStatusProfilePic.gameObject.SetActive(false);
				onlineStatusNoProfilePic.gameObject.SetActive(showOnline);
				watchingProfilePic.gameObject.SetActive(false);
				watchingNoProfilePic.gameObject.SetActive(showWatching);
			}
			
			if (MatchmakingNameSelected != null && game.RemotePlayer.IsMatchmakingPlaceholderUser()) {
				MatchmakingNameSelected.SetActive(true);
				MatchmakingNameNotSelected.SetActive(true);
				rightPlayerNameSelected.gameObject.SetActive(false);
				rightPlayerNameNotSelected.gameObject.SetActive(false);
				rightPlayerNameOnlineSelected.gameObject.SetActive(false);
				rightPlayerNameOnlineNotSelected.gameObject.SetActive(false);
			} else {
				if (MatchmakingNameSelected != null) {
					MatchmakingNameSelected.SetActive(false);
					MatchmakingNameNotSelected.SetActive(false);
				}
				rightPlayerNameSelected.gameObject.SetActive(!showOnline);
				rightPlayerNameNotSelected.gameObject.SetActive(!showOnline);
				rightPlayerNameOnlineSelected.gameObject.SetActive(showOnline);
				rightPlayerNameOnlineNotSelected.gameObject.SetActive(showOnline);
			}
		}
	}	
	
	/// <summary>
	/// Moves the page from lastRefreshedGame to a newly loaded currentPlayingGame without losing
	/// what the user was doing locally. All local tiles are first recalled from the board. Each
	/// tile that was on a still-empty cell is put back; one whose cell has meanwhile been filled,
	/// or whose blank no longer matches, gets a free rack position instead. Display rack positions
	/// and the animation queue are then carried over before lastRefreshedGame is replaced.
	/// </summary>
	private void UpdateVariablesToNewGameObject()
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		GameManager.Instance.eventManager.OnGameChanged.Invoke(game);

		// Need to batch check for other aspects of the game that would be local but have changed.
		// The BoardRack has changed, but is the same
		if (lastRefreshedGame != null)
		{
			Rack oldRack = lastRefreshedGame.LocalPlayer.Rack;
			Rack newRack = game.LocalPlayer.Rack;

			// We need to undo anything that might be different locally first.
			List<Tuple<int, int>> oldRackProposedMove = oldRack.ProposedMove;

			// Recall all the local tiles
			BoardMechanic.Instance.boardController.OnUndoTurn();

			// Rack slots whose tile could not be put back on the board. They receive a free
			// display position after the loop.
			List<int> indexesToFillIn = new List<int>();
			for (int i = 0; i < oldRackProposedMove.Count; i++)
			{
				Tuple<int, int> boardCoord = oldRackProposedMove[i];
				if (boardCoord != null)
				{
					string letterOfInterest = oldRack.Letters[i];
					string alreadyPlacedLetter = newRack.Letters[i];
					
					// This is a casing check to see if the letter was blank, or already a placed blank.
					// We do casing check to preserve whether a letter was selected.
					bool originalLetterBlank = !string.IsNullOrEmpty(letterOfInterest) && (letterOfInterest == " " || letterOfInterest.ToUpper() == letterOfInterest);
					// Examples: " " and "E" count as blanks, "e" does not, and a null or empty
					// slot is never a blank.
					bool alreadyPlacedLetterBlank = !string.IsNullOrEmpty(alreadyPlacedLetter) && (alreadyPlacedLetter == " " || alreadyPlacedLetter.ToUpper() == alreadyPlacedLetter);

					// If this isn't reserved for remote, then this is something we should place.
					if (string.IsNullOrEmpty(game.GetCurrentGrid()[boardCoord.Item1, boardCoord.Item2]))
					{
						// Force set the display rack to disconnect them.
						newRack.forceSetDisplayRackPosition(-1, i);
						
						// Undo placement restriction for re-placing a blank tile
						if (alreadyPlacedLetterBlank) {
							// When both the old and new slots hold blanks, the old chosen letter
							// is restored: the proposal is re-added, the tile goes back to its
							// cell, and chooseLetterForBlank re-applies the letter. A blank in the
							// new rack whose old slot held a normal letter cannot be placed as
							// that letter, so it joins the fill-in list.
							if (originalLetterBlank) {
								newRack.addProposedMove(i, oldRackProposedMove[i]);
								BoardMechanic.Instance.boardVisualCreation.BoardRack.RemoveLetterAtRackIndex(i);
								BoardMechanic.Instance.boardController.MoveLetterToBoard(letterOfInterest, i, oldRackProposedMove[i].Item1, oldRackProposedMove[i].Item2);
								newRack.chooseLetterForBlank(i, letterOfInterest);
							} else {
								indexesToFillIn.Add(i);
							}
						} else {
							// Recall the move onto the board
							newRack.addProposedMove(i, oldRackProposedMove[i]);
							// The letter placed comes from the new rack at the same index, so a
							// slot whose letter changed puts its new letter on the old cell.
							BoardMechanic.Instance.boardVisualCreation.BoardRack.RemoveLetterAtRackIndex(i);
							BoardMechanic.Instance.boardController.MoveLetterToBoard(newRack.Letters[i], i, oldRackProposedMove[i].Item1, oldRackProposedMove[i].Item2);
						}
					}
					// This is something that has been placed in the meantime and should thus not be recalled locally.
					// To replicate "best-effort" as possible, we should find the next best rack index that is slightly different.
					else
					{
						indexesToFillIn.Add(i);
					}
				}
			}
			
			// Place the remaining rack indexes that couldn't be placed.
			foreach (int index in indexesToFillIn) {
				// Each leftover slot gets whatever position FindUnusedRackPosition returns at that
				// moment, in the order the slots were queued.
				newRack.forceSetDisplayRackPosition(newRack.FindUnusedRackPosition(), index);
			}

			// For all the ones that are local rack positions that were placed originally, keep those rack positions.
			// Don't worry about validation of the rack position being in the right spot.
			for (int i = 0; i < oldRack.DisplayRackPosition.Count; i++)
			{
				// Old display positions other than -1 are copied last, so they override any
				// position set above for the same slot. A -1 in the old rack leaves the new value
				// untouched.
				if (oldRack.DisplayRackPosition[i] != -1)
				{
					newRack.forceSetDisplayRackPosition(oldRack.DisplayRackPosition[i], i);
				}
			}
		}

		// Animqueue copy
		AnimQueue oldAnimQueue = lastRefreshedGame.LocalPlayer.AnimQueue;
		// newAnimQueue.ReplaceWith is given the old queue before lastRefreshedGame is swapped. The
		// page marks actions seen on lastRefreshedGame's queue and later reads unseen actions from
		// the new one.
		AnimQueue newAnimQueue = game.LocalPlayer.AnimQueue;
		newAnimQueue.ReplaceWith(oldAnimQueue);

		lastRefreshedGame = game;
	}
	
	/// <summary>
	/// Makes the board and the opponent's score look as they did before the unseen actions, so the
	/// animations can reveal them. Tiles of each unseen NormalMove are hidden, and that move's
	/// score is taken off the displayed remote score. Other actions change nothing here.
	/// </summary>
	private void UndoVisualsForActions(List<AnimAction> anims) {
		int opponentScore = lastRefreshedGame.RemotePlayer.Score;
		bool opponentMakeMoveFound = false;
		
		foreach (AnimAction action in anims) {
			MoveMadeAnimAction moveAction = action as MoveMadeAnimAction;
			if (moveAction != null && moveAction.MoveIndices != null) {
				Move thisMove = lastRefreshedGame.GetMoveForIndices(moveAction.MoveIndices);
				NormalMove move = thisMove as NormalMove;
				if (move != null) {
					List<BoardIndex> boardIndices = new List<BoardIndex>();
					foreach (ProposedLetter proposed in move.getTurns()) {
						boardIndices.Add(new BoardIndex(proposed.r, proposed.c));
					}
					BoardMechanic.Instance.boardVisualCreation.HideLettersAt(boardIndices);
					opponentScore -= move.getScore();
					opponentMakeMoveFound = true;
				}
			}
		}
		
		// Find if the game just ended, and the opponent's score did not account for the extra points.
		if (opponentMakeMoveFound && lastRefreshedGame.IsGameOver) {
			Player local = lastRefreshedGame.LocalPlayer;
			Player remote = lastRefreshedGame.RemotePlayer;

			// When a game ends with an emptied rack, the final scores include the leftover-rack
			// adjustment, and it is undone here. Each player's own leftover points are added back,
			// and the player who went out loses the opponent's leftover points. Example: local
			// rack empty, remote rack worth 6, local 120, remote 100 after an unseen 20-point
			// move. The remote label shows 100 - 20 + 6 = 86 and the local one 120 + 0 - 6 = 114.
			if (local.Rack.IsEmpty || remote.Rack.IsEmpty) {
				int newLocalScore = lastRefreshedGame.LocalPlayer.Score;
				
				opponentScore += remote.Rack.GetPointsToSubtract;
				newLocalScore += local.Rack.GetPointsToSubtract;
				if (local.Rack.IsEmpty) {
					newLocalScore -= remote.Rack.GetPointsToSubtract;
				} else {
					opponentScore -= local.Rack.GetPointsToSubtract;
				}

				leftPlayerScoreSelected.text = newLocalScore.ToString ();
				leftPlayerScoreNotSelected.text = newLocalScore.ToString();
			}
		}
		
		// The remote labels are written on every call; the local labels only in the game-over case
		// above.
		rightPlayerScoreSelected.text = opponentScore.ToString();
		rightPlayerScoreNotSelected.text = opponentScore.ToString();
	}

	/// <summary>
	/// Runs only while idle. UndoVisualsForActions is applied to the unseen list even when nothing
	/// will animate. If the local player has a user and at least one unseen action, the state
	/// becomes PendingAnimation and ShowAnimations plays them, ending with a save and a fresh
	/// RefreshUI.
	/// </summary>
	public void ShowAnimQueue()
	{
		if(currentAnimationState != AnimationState.NoAnimation)
			return;

		List<AnimAction> anims = lastRefreshedGame.LocalPlayer.AnimQueue.GetAllUnseenActions();
		UndoVisualsForActions(anims);

		bool hasNewUnseenActions = lastRefreshedGame.LocalPlayer.HasUser && lastRefreshedGame.LocalPlayer.AnimQueue.GetNextUnseenAction() != null;
		if (hasNewUnseenActions) {
			currentAnimationState = AnimationState.PendingAnimation;
			StartCoroutine(ShowAnimations());
		}
		
	}

	private void InitDebugUI()
	{
		string gameId = lastRefreshedGame.GameId;
		showDebugText(gameIdText, "V:" + CurrentBundleVersion.fullVersion + " Game ID: " + gameId);
		showDebugText(localUserId, "User ID: " + lastRefreshedGame.LocalPlayer.UserId);
		showDebugText(remoteUserId, "User ID: " + lastRefreshedGame.RemotePlayer.UserId);
	}

	/// <summary>
	/// Example: 1 remaining gives "1 tile left", while 0 or 7 give "0 tiles left" and "7 tiles
	/// left", with the number wrapped in a white rich-text colour tag. The empty-bag label, when
	/// assigned, mirrors the same text.
	/// </summary>
	private void RefreshBagUI()
	{
		int remaining = lastRefreshedGame.LetterBag.RemainingCount;
		tilesRemainingText.text = "<color=\"white\">" + remaining.ToString() + "</color> tile" + (remaining == 1 ? string.Empty : "s") + " left";
		if (tilesRemainingEmptyText)
			tilesRemainingEmptyText.text = tilesRemainingText.text;

		tilesProgressBar.percent = lastRefreshedGame.LetterBagProgress;
	}

	/// <summary>
	/// Rebuilds the activity log from the local player's move list. Older moves become instantiated
	/// prefab entries, the newest fills activityLogLastMsg, and an empty list clears it.
	/// </summary>
	private void RefreshMoveLogUI()
	{
		foreach (Text text in moveLogText)
			Destroy(text.gameObject);
		moveLogText.Clear();

		// Every move but the last goes into the scrolling log; the last one is shown on its own.
		List<string> moves = lastRefreshedGame.GetMovesForPlayer(lastRefreshedGame.LocalPlayer);
		for (int i = 0; i < moves.Count - 1; i++)
		{
			Text entry = Instantiate(activityLogPrefab);
			entry.gameObject.SetActive(true);
			entry.transform.SetParent(activityLogContainer.transform, false);
			entry.text = moves[i];
			moveLogText.Add(entry);
		}

		if (moves.Count == 0)
			activityLogLastMsg.text = string.Empty;
		else
			activityLogLastMsg.text = moves[moves.Count - 1];

		// Grow the log with its entries, and only allow scrolling once it reaches its maximum height.
		float logHeight = 160f + moveLogText.Count * 65f;
		// Example: 3 entries give 160 + 3 * 65 = 355, and 15 entries give 1135. 16 entries would
		// give 1200 and are capped to 1180; only at that cap does the exact comparison below turn
		// scrolling on.
		logHeight = Mathf.Min(logHeight, 1180f);
		RectTransform logRect = playerActivityBgLarge.GetComponent<RectTransform>();
		Vector2 size = logRect.sizeDelta;
		size.y = logHeight;
		logRect.sizeDelta = size;
		activityLogScrollView.enabled = logHeight == 1180f;
	}

	/// <summary>
	/// Fills both player panels from currentPlayingGame. Power buttons show only when the player's
	/// champ is known. The remote side has three sources: a player with a loaded user, a campaign
	/// AI opponent, or a user summary looked up by id, with the raw player name as the last
	/// fallback. Scores are written last for every branch.
	/// </summary>
	private void RefreshPlayerUI()
	{
		Player local = GameManager.Instance.userData.currentPlayingGame.LocalPlayer;
		Player remote = GameManager.Instance.userData.currentPlayingGame.RemotePlayer;

		leftPlayerNameSelected.text = local.Name;
		leftPlayerNameNotSelected.text = local.Name;
		leftPlayerScoreSelected.text = local.Score.ToString();
		leftPlayerScoreNotSelected.text = local.Score.ToString();
		leftPlayerChamp.SetSkin(local.Skin);
		leftPlayerChamp.SetIdle(0);

		if (local.Champ != ChampManager.Instance.UnknownChamp)
		{
			mySideSelectedpower1.UpdatePowerButton(local, 0, 1, this);
			mySideSelectedpower2.UpdatePowerButton(local, 1, 2, this);
			mySideSelectedpower3.UpdatePowerButton(local, 2, 3, this);
			theirSideSelectedpower1.UpdatePowerButton(local, 0, 1, this);
			theirSideSelectedpower2.UpdatePowerButton(local, 1, 2, this);
			theirSideSelectedpower3.UpdatePowerButton(local, 2, 3, this);
		}
		else
		{
			mySideSelectedpower1.gameObject.SetActive(false);
			mySideSelectedpower2.gameObject.SetActive(false);
			mySideSelectedpower3.gameObject.SetActive(false);
			theirSideSelectedpower1.gameObject.SetActive(false);
			theirSideSelectedpower2.gameObject.SetActive(false);
			theirSideSelectedpower3.gameObject.SetActive(false);
		}

		if (remote.Champ != ChampManager.Instance.UnknownChamp)
		{
			opponentPower1.UpdatePowerButton(remote, 0, 4, this);
			opponentPower2.UpdatePowerButton(remote, 1, 5, this);
			opponentPower3.UpdatePowerButton(remote, 2, 6, this);
		}
		else
		{
			opponentPower1.gameObject.SetActive(false);
			opponentPower2.gameObject.SetActive(false);
			opponentPower3.gameObject.SetActive(false);
		}

		UpdateLeftPlayerChampMeter(false);

		if (remote.HasUser)
		{
			LevellingStatus status = remote.User.ChampLevels.GetChampLevel(remote.Champ);
			rightPlayerChampLevel.text = status.CurrentLevel.ToString();
			rightPlayerNameSelected.text = remote.User.DisplayName;
			rightPlayerNameNotSelected.text = remote.User.DisplayName;
			rightPlayerNameOnlineSelected.text = remote.User.DisplayName;
			rightPlayerNameOnlineNotSelected.text = remote.User.DisplayName;

			// The profile circle stays hidden until the sprite arrives. The callback then shows it
			// and re-runs UpdateWatchingStatusUI, whose layout depends on the circle being active.
			// With no profile URL it stays hidden.
			if (remotePlayerProfileTileCircle != null) {
				remotePlayerProfileTileCircle.SetActive(false);
				if (!string.IsNullOrEmpty(remote.User.ProfileURL)) {
					AssetManager.Instance.GetProfileSprite(remote.User.ProfileURL, remote.User.ProfileCacheKey, remoteProfileIcon, (Sprite sprite) => {
						remotePlayerProfileTileCircle.SetActive(true);
						UpdateWatchingStatusUI();
					});
				}
			}
		}
		else if (remote.campaignAiId != null)
		{
			AIPlayer aiPlayer = remote.AIPlayer;
			rightPlayerNameSelected.text = aiPlayer.UserName;
			rightPlayerNameNotSelected.text = aiPlayer.UserName;
			rightPlayerChampXpIcon.SetActive(false);
			MatchmakingNameSelected.SetActive(false);
			MatchmakingNameNotSelected.SetActive(false);
			MatchmakingChampImage.SetActive(false);
			rightPlayerChamp.gameObject.SetActive(false);
			soloModeOpponent.gameObject.SetActive(true);
			soloModeOpponent.sprite = aiPlayer.ProfileIconSprite;

			// Border colour follows the difficulty of the solo opponent.
			AITurnLogic logic = aiPlayer.GetLogic();
			// Difficulty values below 2 show the easy border, 2 and 3 the medium, and above 3 the
			// hard; for example, difficulty 3 shows medium. With no logic object the borders keep
			// their previous state.
			if (logic != null) {
				soloModeOpponentBorderEasy.gameObject.SetActive(logic.difficulty < 2);
				soloModeOpponentBorderMedium.gameObject.SetActive(logic.difficulty > 1 && logic.difficulty < 4);
				soloModeOpponentBorderHard.gameObject.SetActive(logic.difficulty > 3);
			}
		}
		else
		{
			UserSummary summary = GameManager.Instance.userData.GetUserSummary(remote.UserId);
			if (summary != null)
			{
				if (rightPlayerChampXpIcon != null)
					rightPlayerChampXpIcon.SetActive(!remote.IsMatchmakingPlaceholderUser());

				rightPlayerChampLevel.text = summary.GetChampLevel(remote.Champ.ChampId).ToString();
				rightPlayerNameSelected.text = summary.GetNameForDisplay();
				rightPlayerNameNotSelected.text = summary.GetNameForDisplay();
				rightPlayerNameOnlineSelected.text = summary.GetNameForDisplay();
				rightPlayerNameOnlineNotSelected.text = summary.GetNameForDisplay();

				if (remotePlayerProfileTileCircle != null) {
					remotePlayerProfileTileCircle.SetActive(false);
					if (!string.IsNullOrEmpty(summary.ProfileURL)) {
						AssetManager.Instance.GetProfileSprite(summary.ProfileURL, summary.ProfileCacheKey, remoteProfileIcon, (Sprite sprite) => {
							remotePlayerProfileTileCircle.SetActive(true);
							UpdateWatchingStatusUI();
						});
					}
				}
			}
			else
			{
				if (rightPlayerChampXpIcon != null)
					rightPlayerChampXpIcon.SetActive(false);

				rightPlayerNameSelected.text = remote.Name;
				rightPlayerNameNotSelected.text = remote.Name;
				rightPlayerNameOnlineSelected.text = remote.Name;
				rightPlayerNameOnlineNotSelected.text = remote.Name;

				if (remotePlayerProfileTileCircle != null)
					remotePlayerProfileTileCircle.SetActive(false);
			}

			// A matchmaking placeholder shows MatchmakingChampImage in place of the champ sprite.
			// Other opponents get their skin in idle pose 1.
			if (MatchmakingChampImage != null && remote.IsMatchmakingPlaceholderUser()) {
				MatchmakingChampImage.SetActive(true);
				rightPlayerChamp.gameObject.SetActive(false);
			} else {
				if (MatchmakingChampImage != null)
					MatchmakingChampImage.SetActive(false);
				rightPlayerChamp.gameObject.SetActive(true);
				rightPlayerChamp.SetSkin(remote.Skin);
				rightPlayerChamp.SetIdle(1);
			}
		}

		rightPlayerScoreSelected.text = remote.Score.ToString();
		rightPlayerScoreNotSelected.text = remote.Score.ToString();
	}

	/// <summary>
	/// Redraws the board from the current game. It clears hints and highlights, lays out the
	/// letters and square types, labels bonus squares and highlights the last word played.
	/// </summary>
	protected void RefreshBoardUI()
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		Champ champ = game.LocalPlayer.Champ;

		BoardMechanic.Instance.boardVisualCreation.ClearHintTiles();
		BoardMechanic.Instance.boardVisualCreation.ClearHighlight();
		BoardMechanic.Instance.boardVisualCreation.PopulateBoardWithLetters(game);
		BoardMechanic.Instance.boardVisualCreation.UpdateMatrixTypes(game);

		// Bonus labels only show on squares that haven't been played on yet.
		string[,] squareBonuses = new string[game.BoardHeight, game.BoardWidth];
		for (int row = 0; row < game.BoardHeight; row++)
		{
			for (int col = 0; col < game.BoardWidth; col++)
			{
				// Example: an unplayed square whose value for the local champ is 3 gets "+3". A
				// value of 0 or less, or any square holding a played tile, gets an empty label.
				int bonus = game.GetScoreGridAt(champ, row, col);
				squareBonuses[row, col] = game.getPlayedTileAt(row, col) != null ? string.Empty : (bonus > 0 ? "+" + bonus : string.Empty);
			}
		}
		BoardMechanic.Instance.boardVisualCreation.PopulateSquareBonuses(squareBonuses);
		BoardMechanic.Instance.boardVisualCreation.SelectLastWordPlayed(game.GetLastPlayedWord());
	}

	/// <summary>
	/// StopAllCoroutines cancels any animation still running on this page, including ones that
	/// would have reset currentAnimationState or released the input scrim. Show sets the state
	/// afresh on the next visit.
	/// </summary>
	public override void OnTransitionOutIsStarted()
	{
		EmptyBoard.SetActive(true);
		StopAllCoroutines();
	}

	/// <summary>
	/// Champ skins are cleared and the power champ hidden once the page is off screen.
	/// </summary>
	public override void OnTransitionOutIsFinished()
	{
		leftPlayerChamp.SetSkin(null);
		rightPlayerChamp.SetSkin(null);
		powerChamp.SetSkin(null);
		powerChamp.gameObject.SetActive(false);
	}

	public override void OnTransitionInIsFinished()
	{
		ShowGameOverIfDoneTransition();
	}

	/// <summary>
	/// ShowGameOverPopup only records the request. The popup appears from
	/// ShowGameOverIfDoneTransition once the transition-in has finished, or later from
	/// OnTransitionInIsFinished. The flag is then cleared so it shows once.
	/// </summary>
	private void ShowGameOverPopup()
	{
		shouldShowGameOver = true;
		ShowGameOverIfDoneTransition();
	}

	private void ShowGameOverIfDoneTransition()
	{
		if (shouldShowGameOver && IsTransitionInFinished)
		{
			SoundManager.PlaySoundForTrigger(SoundEffectTrigger.EndOfGame);
			if (GameManager.Instance.userData.currentPlayingGame.GameStartMode == GameStartMode.Campaign)
				UIManager.Instance.ShowPopup(MenuPopups.CampaignGameOverPopup).GetComponent<CampaignGameOverPopup>().Open();
			else
				UIManager.Instance.ShowPopup(MenuPopups.GameOverPopup).GetComponent<GameOverPopup>().Open();
			shouldShowGameOver = false;
		}
	}

	/// <summary>
	/// Shows rounds left when the game has a turn limit; a limit of 0 or less leaves the counters
	/// as they are. Example with a limit of 10: turn 1 is round 1 and shows 10 (long), and turn 15
	/// is round 8 and shows 3 (medium). Turn 19 is round 10 and shows 1 (short). Turn 25 would be
	/// round 13, is clamped to 10, and still shows 1.
	/// </summary>
	public void RefreshTurnUI()
	{
		if (lastRefreshedGame.TurnLimit <= 0)
			return;

		// Each round is two turns, one per player.
		int round = 1 + (lastRefreshedGame.TurnNumber - 1) / 2;
		if (round > lastRefreshedGame.TurnLimit)
			round = lastRefreshedGame.TurnLimit;

		int turnsLeft = lastRefreshedGame.TurnLimit - (round - 1);
		turnsLeftLong.SetActive(turnsLeft > 3);
		turnsLeftMedium.SetActive(turnsLeft <= 3 && turnsLeft > 1);
		turnsLeftShort.SetActive(turnsLeft == 1);
		turnNumberShort.text = turnsLeft.ToString();
		turnNumberMedium.text = turnsLeft.ToString();
		turnNumberLong.text = turnsLeft.ToString();
	}

	/// <summary>
	/// Central redraw, which does nothing while any animation state is active or an ad is playing.
	/// A replaced Game object is adopted first, then every panel is drawn, then unseen animations
	/// get a chance to run. If they start, the method stops, because ShowAnimations ends with a
	/// save whose callback calls RefreshUI again. Turn indicators, rack, effects, logs, ads and
	/// end-of-game or next-turn handling come only after that.
	/// </summary>
	public virtual void RefreshUI()
	{
		if (currentAnimationState != AnimationState.NoAnimation || AdsManager.Instance.IsPlayingAd)
			return;

		Game game = GameManager.Instance.userData.currentPlayingGame;
		if (game != lastRefreshedGame)
			UpdateVariablesToNewGameObject();

		if (!container.activeInHierarchy)
			container.SetActive(true);

		// Only offer how to play while the first campaign node isn't complete yet.
		bool showHowToPlay = false;
		if (!string.IsNullOrEmpty(game.CampaignId) && !game.LocalPlayer.User.HasCompletedGamesFtue) {
			showHowToPlay = game.LocalPlayer.User.campaignProgress.GetCampaignStateForNode(game.CampaignId, 0) != CampaignProgress.NodeState.Complete;
		}
		if (howToPlayButton != null)
			howToPlayButton.SetActive(showHowToPlay);

		InitDebugUI();
		RefreshPlayerUI();
		RefreshBoardUI();
		UpdateWatchingStatusUI();

		if (missionsBadge != null) {
			missionsBadge.SetActive(false);
		}

		UpdateUnreadMessages();
		UpdatePlayButton(game);
		UpdateCanUndo(game);
		RefreshTurnUI();

		if (game.CurrentPlayer == game.LocalPlayer || game.IsGameOver)
		{
			// Unseen actions are played only on the local player's turn or after the game has
			// ended.
			ShowAnimQueue();
			if (currentAnimationState != AnimationState.NoAnimation)
				return;
		}

		Player local = game.LocalPlayer;
		Player remote = game.RemotePlayer;
		leftPlayerSelectedState.SetActive(game.CurrentPlayer == local);
		leftPlayerNotSelectedState.SetActive(game.CurrentPlayer == remote);
		rightPlayerSelectedState.SetActive(game.CurrentPlayer == remote);
		rightPlayerNotSelectedState.SetActive(game.CurrentPlayer == local);
		leftPlayerTurnInd.SetActive(game.CurrentPlayer == local);
		rightPlayerTurnInd.SetActive(game.CurrentPlayer == remote);
		leftPlayerSky.SetActive(game.CurrentPlayer == local);
		rightPlayerSky.SetActive(game.CurrentPlayer == remote);
		leftPlayerGlow.SetActive(game.CurrentPlayer == local);
		rightPlayerGlow.SetActive(game.CurrentPlayer == remote);

		BoardMechanic.Instance.boardVisualCreation.BoardRack.RefreshLetters(game.LocalPlayer.Rack);
		TurnOnActivityShadow();

		// Each active effect on the local player is applied as its own coroutine on every refresh.
		foreach (Effect effect in local.ActiveEffects)
			StartCoroutine(effect.Apply());

		lastMoveText.text = game.GetLastMajorMoveForPlayer(game.LocalPlayer);
		RefreshMoveLogUI();
		RefreshBagUI();
		UIManager.Instance.TryShowPendingLevelup();

		// When an interstitial is due, the rest of the refresh is skipped, including game-over and
		// next-turn handling. The RefreshUI in the ad callback redoes it.
		if (AdsManager.Instance.ShouldShowInterstitial()) {
			AdsManager.Instance.ShowInterstitialAd((bool success) => {
				RefreshUI();
				AdsManager.Instance.LoadInterstitialAd();
			});
			return;
		}

		UIManager.Instance.ResumeObjectiveToasts();

		// WinLossStatus holds "Rejected" or the winning player's user id. A value matching neither
		// player leaves both champs in their current pose but still shows the game-over popup.
		if (game.IsGameOver)
		{
			if (game.WinLossStatus == "Rejected")
			{
				leftPlayerChamp.SetDefeat();
				if (!UIManager.Instance.IsPopupActive(MenuPopups.RejectedGamePopup)) {
					SoundManager.PlaySoundForTrigger(SoundEffectTrigger.EndOfGame);
					UIManager.Instance.ShowPopup(MenuPopups.RejectedGamePopup).GetComponent<RejectedGamePopup>().Init(game);
				}
			}
			else
			{
				if (game.WinLossStatus == game.LocalPlayer.UserId) {
					leftPlayerChamp.SetDance(-1);
					rightPlayerChamp.SetDefeat();
				} else if (game.WinLossStatus == game.RemotePlayer.UserId) {
					leftPlayerChamp.SetDefeat();
					rightPlayerChamp.SetDance(-1);
				}

				if (!UIManager.Instance.IsPopupActive(MenuPopups.GameOverPopup) && !UIManager.Instance.IsPopupActive(MenuPopups.CampaignGameOverPopup))
					ShowGameOverPopup();
			}
		}
		else if (game.IsPendingExtension)
		{
			// A game waiting for an extension shows the more-moves popup, which is not opened
			// again while it is already showing.
			if (!UIManager.Instance.IsPopupActive(MenuPopups.CampaignMoreMovesPopup)) {
				GameObject popup = UIManager.Instance.ShowPopup(MenuPopups.CampaignMoreMovesPopup);
				popup.GetComponent<CampaignMoreMovesPopup>().Show(game);
			}
		}
		else
		{
			// Otherwise the game is still running, and NextTurn lets the game run its turn-start
			// logic.
			StartCoroutine(NextTurn(game));
		}

		// The prompt for a new FTUE game appears in a normal match while it is the opponent's turn
		// and the user has not finished the games FTUE.
		if (!lastRefreshedGame.IsTutorialGame
			&& lastRefreshedGame.GameStartMode != GameStartMode.Campaign
			&& !lastRefreshedGame.LocalPlayer.User.HasCompletedGamesFtue
			&& lastRefreshedGame.CurrentPlayer != lastRefreshedGame.LocalPlayer) {
			// Wait for a level up popup to close before prompting for a new game.
			if (UIManager.Instance.IsPopupActive(MenuPopups.ChampLevelUpPopup)) {
				// Removing before adding keeps a single subscription even when RefreshUI runs
				// several times while the level-up popup is open.
				GameManager.Instance.eventManager.OnLevelupClosed -= ShowFtuePopupWhenLevelupClosed;
				GameManager.Instance.eventManager.OnLevelupClosed += ShowFtuePopupWhenLevelupClosed;
			} else {
				// DialogueAnimation blocks further refreshes until a button in the FTUE popup sets
				// the state back.
				currentAnimationState = AnimationState.DialogueAnimation;
				StartCoroutine(CreateNewFtueGame());
			}
		} else if (ShowGamesFtuePlayPrompt) {
			StartCoroutine(PromptFtuePlay());
			ShowGamesFtuePlayPrompt = false;
		}
	}

	private void ShowFtuePopupWhenLevelupClosed()
	{
		// Runs once, because it unsubscribes itself before starting the prompt.
		GameManager.Instance.eventManager.OnLevelupClosed -= ShowFtuePopupWhenLevelupClosed;
		currentAnimationState = AnimationState.DialogueAnimation;
		StartCoroutine(CreateNewFtueGame());
	}

	/// <summary>
	/// TryStartTurn reports through its callback whether it changed the game. Only then is the game
	/// saved and the UI redrawn from the save callback. The undo state is recomputed in either
	/// case.
	/// </summary>
	protected virtual IEnumerator NextTurn(Game game)
	{
		bool didChange = false;
		yield return StartCoroutine(game.TryStartTurn((bool result) => didChange = result));

		if (didChange) {
			GameManager.Instance.saveStateManager.UpdateGameAndUser(game, () => RefreshUI());
		}
		UpdateCanUndo(game);
	}

	/// <summary>
	/// Draws a rejected game with the same panels as a refresh but with all turn indicators off. No
	/// animations or next-turn logic run, and the rejected popup is shown unless it is already
	/// open.
	/// </summary>
	private void SetupRejectedUI()
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		if (game != lastRefreshedGame)
			UpdateVariablesToNewGameObject();

		if (!container.activeInHierarchy)
			container.SetActive(true);

		InitDebugUI();
		RefreshPlayerUI();
		RefreshBoardUI();

		leftPlayerTurnInd.SetActive(false);
		rightPlayerTurnInd.SetActive(false);
		leftPlayerSky.SetActive(false);
		rightPlayerSky.SetActive(false);
		leftPlayerGlow.SetActive(false);
		rightPlayerGlow.SetActive(false);

		// The rack is shown only when the local player is player number 1 of the game; otherwise
		// it is cleared.
		if (game.getPlayerNumber(1).IsLocalPlayer)
			BoardMechanic.Instance.boardVisualCreation.BoardRack.RefreshLetters(game.LocalPlayer.Rack);
		else
			BoardMechanic.Instance.boardVisualCreation.BoardRack.ClearRack();

		UpdatePlayButton(game);
		UpdateCanUndo(game);
		lastMoveText.text = game.GetLastMajorMoveForPlayer(game.LocalPlayer);
		RefreshMoveLogUI();
		RefreshBagUI();
		UpdateWatchingStatusUI();

		if (missionsBadge != null) {
			missionsBadge.SetActive(false);
		}

		UpdateUnreadMessages();

		if (!UIManager.Instance.IsPopupActive(MenuPopups.RejectedGamePopup)) {
			UIManager.Instance.ShowPopup(MenuPopups.RejectedGamePopup).GetComponent<RejectedGamePopup>().Init(game);
		}
	}

	/// <summary>
	/// Created afresh in every Show with a reference to this page. The power handlers and
	/// ShowMoveAnimation use it to animate powers.
	/// </summary>
	private PowerVisualRunner powerVisuals;
	
	/// <summary>
	/// Plays one queued action. Each fade takes 0.2, and the linger is duration minus 0.2, unless
	/// that is under 0.5, in which case the linger is the whole duration. So duration 1 lingers 0.8
	/// and duration 0.6 lingers 0.6, and powers and non-normal moves linger one second more. The
	/// animation state is set here but never reset; the caller does that.
	/// </summary>
	public IEnumerator ShowAnimAction(AnimAction currentAction, double duration, bool track = true)
	{
		double animationDuration = 0.2f;
		double lingerDuration = duration - animationDuration;
		if(lingerDuration < 0.5)
			lingerDuration = duration;

		// Remembers whether input was already locked, so a caller's lock, such as the one
		// ShowAnimations holds, is not released at the end.
		bool scrimState = IsEmoteScrim;
		ActivateInputScrim();
		
		{
			// Mutually exclusive, but the "linger segment of the bubble is part of the move action
			string message = "";
			CanvasGroup animatee = null;
			
			EmoteAnimAction emote = currentAction as EmoteAnimAction;
			PowerUseAnimAction power = currentAction as PowerUseAnimAction;
			MoveMadeAnimAction moveMade = currentAction as MoveMadeAnimAction;

			if(emote != null)
			{
				currentAnimationState = AnimationState.DialogueAnimation;
				// Emotes from the local player use the left bubble, anything else the right.
				animatee = (emote.Player == lastRefreshedGame.LocalPlayer) ? leftBubbleBackground : rightBubbleBackground;
				message = emote.Emote;

				if (track) {
					Game game = GameManager.Instance.userData.currentPlayingGame;
					// We don't have any analytics on leading up to a not sent emote. We might want to change that, but this is where we could track that emote was sent.
				}
			}
			else if(power != null)
			{
				currentAnimationState = AnimationState.DialogueAnimation;
				message = power.PowerMessage;
				animatee = toastIconBackground;

				// The toast icon comes from the acting player's champ for the power number used.
				toastPowerIcon.sprite = power.Player.Champ.GetPowerIcon(power.PowerNumber);
				if (power.PowerNumber < toastPowerBackgroundSprites.Count) {
					toastPowerBackground.sprite = toastPowerBackgroundSprites[power.PowerNumber];
				}

				// Linger for one extra second for more dramatic powers.
				lingerDuration += 1.0;
			}
			else if(moveMade != null && moveMade.MoveIndices != null)
			{
				Move move = lastRefreshedGame.GetMoveForIndices(moveMade.MoveIndices);
				// Moves that are not NormalMove get a text toast with invisible icon sprites.
				// Normal moves play the full tile animation and leave animatee null, so no toast
				// follows.
				if (move.GetTypeCode() != NormalMove.TypeCode) {
					currentAnimationState = AnimationState.DialogueAnimation;
					message = moveMade.MoveLogMessage;
					animatee = toastIconBackground;

					toastPowerIcon.sprite = AssetManager.Instance.InvisiblePng;
					toastPowerBackground.sprite = AssetManager.Instance.InvisiblePng;
					// Linger for one extra second for more dramatic powers.
					lingerDuration += 1.0;
				} else {
					bool foundLocalPlayer = moveMade.Player == lastRefreshedGame.LocalPlayer;
					if(foundLocalPlayer)
						currentAnimationState = AnimationState.UserMoveAnimation;
					else
						currentAnimationState = AnimationState.OpponentMoveAnimation;
						
					{
						currentMoveBeingDisplayed = lastRefreshedGame.GetMoveForIndices(moveMade.MoveIndices);
						yield return StartCoroutine(ShowMoveAnimation());
						currentMoveBeingDisplayed = null;
					}
				}
			}

			// Toast sequence: every toast text gets the message, alpha starts at 0, one frame
			// passes, and it fades in over animationDuration using frame time. It then holds for
			// lingerDuration, fades out, and is hidden.
			if(animatee != null)
			{
				float alpha = 0f;
				animatee.gameObject.SetActive(true);
				foreach(Text text in toastMessages)
				{
					text.text = message;
				}
				animatee.alpha = alpha;

				yield return new WaitForEndOfFrame();
				
				double dt = 0;
				while(dt < animationDuration)
				{
					dt += Time.deltaTime;
					alpha = (float)(dt / animationDuration);
					animatee.alpha = alpha;
					yield return new WaitForEndOfFrame();
				}

				yield return new WaitForSeconds((float)lingerDuration);

				dt = 0;
				while(dt < animationDuration)
				{
					dt += Time.deltaTime;
					alpha = 1f - (float)(dt / animationDuration);
					animatee.alpha = alpha;
					yield return new WaitForEndOfFrame();
				}

				animatee.alpha = alpha;
				animatee.gameObject.SetActive(false);
			}
		}
		
		if(!scrimState)
			DeactivateInputScrim();
	}

	private AnimAction currentDisplayingAnimFromQueue;
	
	/// <summary>
	/// Normal moves use the tile reveal path. Any other move shows the power champ with the local
	/// player's skin and hands the move to powerVisuals. OnMoveSubmitAnimComplete fires only for
	/// moves by the local player and only when it has listeners.
	/// </summary>
	private IEnumerator ShowMoveAnimation() {
		NormalMove normMove = currentMoveBeingDisplayed as NormalMove;
		if (normMove != null) {
			yield return StartCoroutine(AnimateNormalMove(normMove));
		} else {
			powerChamp.gameObject.SetActive(true);
			powerChamp.SetSkin(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Skin);
			powerChamp.SetIdle(1);
			yield return StartCoroutine(powerVisuals.AnimatePowerMove(currentMoveBeingDisplayed));
		}
		
		if (currentMoveBeingDisplayed.Player.IsLocalPlayer && GameManager.Instance.eventManager.OnMoveSubmitAnimComplete != null)
			GameManager.Instance.eventManager.OnMoveSubmitAnimComplete.Invoke(currentMoveBeingDisplayed);
	}

	/// <summary>
	/// Animates a placed word and its score. The final score is the number currently shown in the
	/// mover's selected score label plus the move's score, so it relies on that label holding the
	/// pre-move score. Example: a label of "42" and an 18-point move tick from 42 to 60. A label
	/// that is not an integer makes Convert.ToInt32 throw.
	/// </summary>
	private IEnumerator AnimateNormalMove(NormalMove normMove) {
		bool localMove = normMove.Player == lastRefreshedGame.LocalPlayer;
		Text labelToAffect = null;

		int scoreDiff = normMove.getScore();
		int finalScore;
		if(!localMove)
		{
			finalScore = Convert.ToInt32(rightPlayerScoreSelected.text) + scoreDiff;
			labelToAffect = rightPlayerScoreSelected;
		}
		else
		{
			finalScore = Convert.ToInt32(leftPlayerScoreSelected.text) + scoreDiff;
			labelToAffect = leftPlayerScoreSelected;
		}
		
		// We need to determine what state we're in.
		// If the user is submitting, we do
		List<BoardIndex> boardIndices = new List<BoardIndex>();
		foreach (ProposedLetter letter in normMove.GetSortedLetters()) {
			boardIndices.Add(new BoardIndex(letter.r, letter.c));
		}

		MoveSummary summary = normMove.getMoveSummary();
		BoardIndex scoreTileIndex = new BoardIndex(summary.footRow, summary.footColumn);

		// UserMoveAnimation means the local player just submitted. Objective toasts pause, the
		// tiles are revealed in place, and the champ jumps.
		if (currentAnimationState == AnimationState.UserMoveAnimation) {
			UIManager.Instance.PauseObjectiveToasts();

			yield return StartCoroutine(
				BoardMechanic.Instance.boardVisualCreation.RevealLocalPlayerTiles(boardIndices, scoreTileIndex));
			leftPlayerChamp.Jump();
		} else {
			// For the opponent, the tiles are hidden first and the camera zooms out if needed.
			// After a half-second pause the tiles are revealed.
			BoardMechanic.Instance.boardVisualCreation.HideLettersAt(boardIndices);
			
			if (!BoardMechanic.Instance.boardVisualCreation.BoardCamera.IsFullyZoomedOut()) {
				BoardMechanic.Instance.boardVisualCreation.BoardCamera.ZoomCameraCenterOn(Vector3.zero);
			}

			yield return new WaitForSeconds(0.5f); // Arbitrary wait time after camera finishes moving before revealing tiles
			yield return StartCoroutine(
				BoardMechanic.Instance.boardVisualCreation.RevealRemotePlayerTiles(boardIndices, scoreTileIndex));
		}

		// Tutorial games skip the score flyup and ticking and just wait 1.7 seconds. Otherwise the
		// points fly to the score label and the cell's score container fades in over 0.4 seconds.
		// The label then ticks up, with timing arguments that differ between local and remote
		// moves.
		if (!normMove.Game.IsTutorialGame) {
			yield return StartCoroutine(FlyupWordPoints(scoreTileIndex, labelToAffect.transform.position, scoreDiff));

			GameObject scoreContainer =
				BoardMechanic.Instance.boardVisualCreation.GetScoreContainer(scoreTileIndex);
			scoreContainer.SetActive(true);
			StartCoroutine(UIUtils.FadeObjectFromTo(scoreContainer, 0.0f, 1.0f, 0.4f));

			if (currentAnimationState == AnimationState.UserMoveAnimation) {
				yield return StartCoroutine(UIUtils.TickUpNumberTextField(labelToAffect, finalScore - scoreDiff,
					finalScore, 30, 0.3f, 1.6f));
			} else {
				yield return StartCoroutine(UIUtils.TickUpNumberTextField(labelToAffect, finalScore - scoreDiff,
					finalScore, 40, 0.3f, 1f));
			}
		} else { // Remove the wait when we don't do ticking
			yield return new WaitForSeconds(1.7f);
		}
		
		// Only a local move refills the rack, and only after the score has finished.
		if (currentAnimationState == AnimationState.UserMoveAnimation) {
			Game game = GameManager.Instance.userData.currentPlayingGame;
			yield return StartCoroutine(
				BoardMechanic.Instance.boardVisualCreation.BoardRack.AnimateRefillRack(game.LocalPlayer.Rack));
		}
	}

	/// <summary>
	/// Plays every unseen action in the local player's queue in order, keeping input locked and 60
	/// frames per second for the whole run. Each action is marked seen before it plays, so a
	/// refresh or reload during play does not replay it. Afterwards the state returns to
	/// NoAnimation and the game is saved with RefreshUI in the callback, which may find newer
	/// unseen actions and start again.
	/// </summary>
	private IEnumerator ShowAnimations() {
		
		FrameRateRequest frq = new FrameRateRequest(60).Activate();
		
		currentDisplayingAnimFromQueue = lastRefreshedGame.LocalPlayer.AnimQueue.GetNextUnseenAction();
		
		// Start input scrim
		ActivateInputScrim();
		
		// For each animation action play it.
		while (currentDisplayingAnimFromQueue != null) {
			// Mark it as seen, if it's the user's turn, we want to hide it until after.
			lastRefreshedGame.LocalPlayer.AnimQueue.MarkSeen(currentDisplayingAnimFromQueue);

			yield return StartCoroutine(ShowAnimAction(currentDisplayingAnimFromQueue, 1, true));

			// Move to the next not seen action.
			currentDisplayingAnimFromQueue = lastRefreshedGame.LocalPlayer.AnimQueue.GetNextUnseenAction();
		}
		
		// Deactivate scrim
		DeactivateInputScrim();

		// Free the frame rate.
		frq.Deactivate();

		// Out of the animation state.
		currentAnimationState = AnimationState.NoAnimation;

		// Propgate a state change for game status
		GameManager.Instance.saveStateManager.UpdateGameAndUser(lastRefreshedGame, () => RefreshUI());
	}

	/// <summary>
	/// Flies a score doober from the cell's screen position to the score label along a quadratic
	/// Bezier. The middle control point goes on the opposite horizontal side from the target. A
	/// label right of centre gets a control x between 10% and 35% of screen width, otherwise
	/// between 65% and 90%, with y between 20% and 60% of the way up. Example: on a 1000-wide
	/// screen with the label at x 800, the control x falls between 100 and 350.
	/// </summary>
	IEnumerator FlyupWordPoints(BoardIndex endTile, Vector3 endPos, int scoreDiff)
	{
		GameObject score = BoardMechanic.Instance.boardVisualCreation.GetScoreContainer(endTile);

		Vector3 startPos = BoardMechanic.Instance.boardVisualCreation.BoardCamera.boardCam.WorldToScreenPoint(score.transform.position);
		startPos.z = endPos.z - 0.01f; // Keep the moving item slightly closer to the camera.
		scoreDoober.SetActive(true);
		scoreDoober.transform.position = startPos;
		scoreDooberText.text = scoreDiff.ToString();

		float heightdiff = endPos.y - startPos.y;
		float w = Screen.width;
		float h = Screen.height;

		Vector3 p0 = startPos;
		Vector3 p2 = endPos;
		Vector3 p1;
		// Opposite x side
		if (endPos.x > Screen.width/2) {
			p1 = new Vector3(
				UnityEngine.Random.Range(w*0.1f, w*0.35f),
				UnityEngine.Random.Range(startPos.y + heightdiff*0.2f, startPos.y + heightdiff*0.6f),
				startPos.z);
		} else {
			p1 = new Vector3(
				UnityEngine.Random.Range(w*0.65f, w*0.9f),
				UnityEngine.Random.Range(startPos.y + heightdiff*0.2f, startPos.y + heightdiff*0.6f),
				startPos.z);
		}
		
		float travelDuration = currentAnimationState == AnimationState.UserMoveAnimation ? 0.4f : 0.3f;
		yield return StartCoroutine(UIUtils.MoveObjectBezier(scoreDoober, p0, p1, p2, travelDuration));
		scoreDoober.SetActive(false);
	}
	
	/// <summary>
	/// Moves nemoBubble to the local score label along a cubic Bezier. Its two control points sit a
	/// third and two thirds of the way up, swung 450 left and 400 right of the midpoint with up to
	/// 100 of random jitter. The bubble is then put back at its start and hidden.
	/// </summary>
	public IEnumerator FloatUpBubble(float duration)
	{
		nemoBubble.gameObject.SetActive(true);
		
		Vector3 startPos = nemoBubble.transform.position;
		Vector3 endPos = leftPlayerScoreSelected.transform.position;
		Vector3 diff = endPos - startPos;
		float yInc = diff.y / 3.0f;
		float xMid = startPos.x + diff.x/2.0f;
		
		Vector3 p1 = new Vector3(xMid - 450f + UnityEngine.Random.Range(-100,100), startPos.y + yInc, startPos.z);
		Vector3 p2 = new Vector3(xMid + 400f + UnityEngine.Random.Range(-100,100), startPos.y + 2.0f*yInc, startPos.z);

		yield return StartCoroutine(UIUtils.MoveObjectBezier(nemoBubble, startPos, p1, p2, endPos, duration));
		nemoBubble.transform.position = startPos;
		nemoBubble.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Shows the power champ and hands the power to powerVisuals. The step events that follow drive
	/// the actual animation.
	/// </summary>
	public void OnPowerActivated(ChampPower power) {
		powerChamp.gameObject.SetActive(true);
		powerChamp.SetSkin(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Skin);
		powerChamp.SetIdle(1);
		powerVisuals.SetAnimatingPower(power);
	}

	public void OnPowerCompleted() {
		powerVisuals.PowerCompleted();
	}

	/// <summary>
	/// Entering a power step locks input and holds a frame-rate request named "PowerAnim".
	/// OnPowerAnimFinished removes that request, unlocks input and returns to NoAnimation.
	/// </summary>
	private void SetPowerVisualState() {
		currentAnimationState = AnimationState.PowerStepAnimation;
		ActivateInputScrim();
		UIManager.Instance.FrameRateManager.RequestFrameRate("PowerAnim", 60);
	}
	
	public void OnNextPowerStep(PowerStepBase step) {
		SetPowerVisualState();
		StartCoroutine(powerVisuals.TransitionToNextStep(step));
	}
	
	public void OnPreviousPowerStep(PowerStepBase step) {
		SetPowerVisualState();
		StartCoroutine(powerVisuals.TransitionToPreviousStep(step));
	}

	public void OnJumpToPowerStep(PowerStepBase step, int index)
	{
		SetPowerVisualState();
		StartCoroutine(powerVisuals.JumpToStep(step, index));
	}

	public void OnPowerAnimFinished() {
		currentAnimationState = AnimationState.NoAnimation;
		UIManager.Instance.FrameRateManager.RemoveFrameRateRequest("PowerAnim");
		DeactivateInputScrim();
	}

	/// <summary>
	/// Only the scrim and these three buttons are touched. DeactivateInputScrim re-enables all
	/// three regardless of their state before the lock.
	/// </summary>
	public void ActivateInputScrim() {
		emoteScrim.SetActive(true);
		correctWordPlay.interactable = false;
		optionsButton.interactable = false;
		undoButton.interactable = false;
	}

	public void DeactivateInputScrim() {
		emoteScrim.SetActive(false);
		correctWordPlay.interactable = true;
		optionsButton.interactable = true;
		undoButton.interactable = true;
	}

	public void OnWordFinderWorkStart()
	{
		UIManager.ShowWordFinderSpinner();
	}
	
	public void OnWordFinderWorkComplete()
	{
		UIManager.CloseWordFinderSpinner();
	}

	/// <summary>
	/// Opens the champ popup only for a known champ. An unknown one just plays the tap sound and
	/// closes any power dialog, and ShowSecondChampInfo does the same for the opponent.
	/// </summary>
	public void ShowFirstChampInfo()
	{
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnHero);
		CloseDetailDialog();

		if(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Champ != ChampManager.Instance.UnknownChamp)
			UIManager.Instance.ShowPopup(MenuPopups.ChampSelectPopup).GetComponent<ChampSelectPopup>()
				.Open(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Champ, GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Skin);
	}
	
	public void ShowSecondChampInfo()
	{
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnOpponentHero);
		CloseDetailDialog();

		if(GameManager.Instance.userData.currentPlayingGame.RemotePlayer.Champ != ChampManager.Instance.UnknownChamp)
			UIManager.Instance.ShowPopup(MenuPopups.ChampSelectPopup).GetComponent<ChampSelectPopup>()
				.Open(GameManager.Instance.userData.currentPlayingGame.RemotePlayer.Champ, GameManager.Instance.userData.currentPlayingGame.RemotePlayer.Skin);
	}
	#endregion


	#region "handle dismiss"

	/// <summary>
	/// Used right after submitting. Whatever the move state, the play area shows the next-game
	/// button, or its disabled copy when no other game is waiting.
	/// </summary>
	public void ForcePlayAsNextGameButton() {
		correctWordPlay.gameObject.SetActive(false);
		normalPlay.SetActive(false);
		nextGamePlay.SetActive(false);
		nextGamePlayDisabled.SetActive(false);

		if (GameManager.Instance.userData.HasNextGame()) {
			nextGamePlay.SetActive(true);
		} else {
			nextGamePlayDisabled.SetActive(true);
		}
	}
	
	/// <summary>
	/// Chooses the play button from the current player's proposed move. On the local player's turn
	/// in a live game it shows the correct-word button for a legal move and the plain one
	/// otherwise. In every other case it shows the next-game button or its disabled copy.
	/// </summary>
	public virtual void UpdatePlayButton(Game game)
	{
		correctWordPlay.gameObject.SetActive(false);
		normalPlay.SetActive(false);
		nextGamePlay.SetActive(false);
		nextGamePlayDisabled.SetActive(false);
		
		MoveSummary summary = game.CurrentPlayer.GetProposedMove().getMoveSummary();
		
		// Handle the is game over.
		if (game.CurrentPlayer.IsLocalPlayer && !game.IsGameOver)
		{
			if (summary.isLegalMove)
				correctWordPlay.gameObject.SetActive(true);
			else
				normalPlay.SetActive(true);
		}
		else if (GameManager.Instance.userData.HasNextGame())
		{
			nextGamePlay.SetActive(true);
		}
		else
		{
			nextGamePlayDisabled.SetActive(true);
		}
	}

	/// <summary>
	/// Shows either the last major move or a validation error for the local proposed move in the
	/// small activity bar. It reads MoveErrorMessages rather than the popup dictionary OnEndTurn
	/// uses, and builds the incorrect-words text the same way.
	/// </summary>
	public void UpdateLastMoveText(Game game)
	{
		string errorMessage = string.Empty;
		MoveSummary summary = game.LocalPlayer.GetProposedMove().getMoveSummary();
		if (summary.moveStatus == MoveStatus.NotLegalWords)
		{
			string words = string.Empty;
			for (int i = 0; i < summary.incorrectWords.Count; i++)
			{
				words += (i < (summary.incorrectWords.Count - 1)) ? summary.incorrectWords[i].ToLower() + " + " : summary.incorrectWords[i].ToLower();
			}
			errorMessage = (summary.incorrectWords.Count > 1) ? words + " are not valid words!" : words + " is not a valid word!";
		}
		else if (GameManager.Instance.designInformation.MoveErrorMessages.ContainsKey(summary.moveStatus.ToString()))
		{
			errorMessage = GameManager.Instance.designInformation.MoveErrorMessages[summary.moveStatus.ToString()];
		}
		
		if (string.IsNullOrEmpty(errorMessage))
		{
			lastMoveText.text = game.GetLastMajorMoveForPlayer(game.LocalPlayer);
			playerActivityBgSmall.gameObject.SetActive(true);
			playerActivityBgSmallBad.gameObject.SetActive(false);
		}
		else
		{
			lastMoveTextBad.text = errorMessage;
			playerActivityBgSmall.gameObject.SetActive(false);
			playerActivityBgSmallBad.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The button takes back tiles when something is proposed or a tile is being dragged, and
	/// otherwise shuffles. The sprite is reassigned only when it actually changes.
	/// </summary>
	public void UpdateCanUndo(Game game)
	{
		Player player = game.LocalPlayer;
	    Rack localRack = player.Rack;
		bool isDragging = BoardMechanic.Instance.boardVisualCreation.BoardRack.IsDraggingTile();
		
		// The use case here is like undoing, but if there's nothing to undo, it helps during active dragging, or if the rack's full.
		if (localRack.HasProposedAnything() || isDragging)
		{
			canUndo = true;
			if(undoImg.sprite != undoSprite)
				undoImg.sprite = undoSprite;
		}
		else
		{
			canUndo = false;
			if(undoImg.sprite != shuffleSprite)
				undoImg.sprite = shuffleSprite;
		}
	}

	#endregion

	#region "first view setup"

	/// <summary>
	/// First view of a new game. Panels are drawn with no turn indicators, both sides in their
	/// selected state, and power buttons hidden so AnimateFirstTimeView can bring them in. The
	/// state stays StartGameAnimation until OnFirstTimeAnimationFinished, so refreshes triggered
	/// meanwhile do nothing.
	/// </summary>
	private void SetupFirstViewUI()
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		if (game != lastRefreshedGame)
			UpdateVariablesToNewGameObject();

		if (!container.activeInHierarchy)
			container.SetActive(true);

		// Set up basic info first
		InitDebugUI();

		RefreshPlayerUI();
		RefreshBoardUI();
		RefreshBagUI();
		UpdateWatchingStatusUI();
		UpdatePlayButton(game);
		UpdateCanUndo(game);
		lastMoveText.text = game.GetLastMajorMoveForPlayer(game.LocalPlayer);

		// Set up the ui the same way as the player's inactive turn.
		leftPlayerTurnInd.SetActive(false);
		rightPlayerTurnInd.SetActive(false);
		leftPlayerSky.SetActive(false);
		rightPlayerSky.SetActive(false);
		leftPlayerGlow.SetActive(false);
		rightPlayerGlow.SetActive(false);
		unreadMsgContainer.SetActive(false);
			
		// Always use right side as not selected.
		rightPlayerNotSelectedState.SetActive(false);
		rightPlayerSelectedState.SetActive(true);
		leftPlayerNotSelectedState.SetActive(false);
		leftPlayerSelectedState.SetActive(true);

		if (missionsBadge != null) {
			missionsBadge.SetActive(false);
		}
			
		// Temporarily disable powers from displaying in the final state, so that we can animate them in.
		mySideSelectedpower1.gameObject.SetActive(false);
		mySideSelectedpower2.gameObject.SetActive(false);
		mySideSelectedpower3.gameObject.SetActive(false);
		theirSideSelectedpower1.gameObject.SetActive(false);
		theirSideSelectedpower2.gameObject.SetActive(false);
		theirSideSelectedpower3.gameObject.SetActive(false);

		// Run the actual first time view.
		StartCoroutine(AnimateFirstTimeView());

		// Flags the new-game prompt for the user's first started game outside tutorial and
		// campaign. RefreshUI shows it after the intro.
		if (!lastRefreshedGame.IsTutorialGame
			&& lastRefreshedGame.GameStartMode != GameStartMode.Campaign
			&& lastRefreshedGame.LocalPlayer.User.GamesFtueNumGamesStarted == 1) {
			// Turns out we want to show the FTUE game to ALL players until they unlock the game.
			ShowGamesFtuePlayPrompt = true;
		}
	}

	/// <summary>
	/// Runs the character slide-in and the rack tile reveal together and continues once both
	/// finish. Unseen actions are first undone visually by UndoVisualsForActions.
	/// </summary>
	private IEnumerator AnimateFirstTimeView()
	{
		UIManager.Instance.FrameRateManager.RequestFrameRate("FirstTimeView", 60);
		
		// Deactivate user input;
		ActivateInputScrim();
		
		// Act as if we've seen any new items. Likely irrelevant now at start.
		List<AnimAction> newAnims = lastRefreshedGame.LocalPlayer.AnimQueue.GetAllUnseenActions();
		UndoVisualsForActions(newAnims);
		
		Game game = GameManager.Instance.userData.currentPlayingGame;

		CoroutineContainer actionList = new CoroutineContainer(this, CoroutineContainer.Type.Concurrent);
		actionList.AddCoroutine(AnimateCharacterSlidein());
		actionList.AddCoroutine(BoardMechanic.Instance.boardVisualCreation.BoardRack.InitAndAnimateTileReveal(game.LocalPlayer.Rack));
		yield return actionList.WaitForAll();
		
		OnFirstTimeAnimationFinished();
	}

	/// <summary>
	/// Animates the intro character slide-in, also capturing the show power reveal info at the same.
	/// </summary>
	private IEnumerator AnimateCharacterSlidein()
	{
		// Both sides stay hidden until the page's transition-in has finished. Each then starts
		// half a screen width outside its final spot, to the left for mySide and to the right for
		// theirSide. After 0.7 seconds both move in over 0.3 seconds, and then the powers are
		// dealt.
		mySide.SetActive(false);
		theirSide.SetActive(false);
		
		// Wait until transition in is finished.
		yield return new WaitUntil(() => IsTransitionInFinished);
		
		// Slide side characters in.
		mySide.SetActive(true);
		theirSide.SetActive(true);

		Vector3 mySideEndPos = mySide.transform.position;
		Vector3 mySideStartPos = new Vector3(mySideEndPos.x - Screen.width/2, mySideEndPos.y, mySideEndPos.z);
		mySide.transform.position = mySideStartPos;

		Vector3 theirSideEndPos = theirSide.transform.position;
		Vector3 theirSideStartPos = new Vector3(theirSideEndPos.x + Screen.width/2, theirSideEndPos.y, theirSideEndPos.z);
		theirSide.transform.position = theirSideStartPos;
		
		yield return new WaitForSeconds(0.7f);

		StartCoroutine(UIUtils.MoveObjectTo(mySide, mySideEndPos, 0.3f));
		yield return StartCoroutine(UIUtils.MoveObjectTo(theirSide, theirSideEndPos, 0.3f));

		yield return StartCoroutine(AnimatePowerReveal());
	}

	/// <summary>
	/// Deals the local player's power tiles in from just past the right edge, staggered, then ticks
	/// up their charge counts with the highest-charge tile last. Tile i moves during [0.15*i,
	/// 0.15*i + 0.3], so tiles 0, 1 and 2 run 0-0.3, 0.15-0.45 and 0.3-0.6. With three powers the
	/// loop runs for 0.15 * 2 + 0.3 = 0.6 seconds.
	/// </summary>
	private IEnumerator AnimatePowerReveal()
	{
		// Gather final positions
		List<Vector3> endPositions = new List<Vector3>();
		// Gather start positions, along with a check for the charge with the highest amount left
		List<Vector3> startPositions = new List<Vector3>();
		
		// Only use my side. Powers should not be animating on the opposite side
		List<UIPowerButtonDragDrop> powerTiles = new List<UIPowerButtonDragDrop> { mySideSelectedpower1, mySideSelectedpower2, mySideSelectedpower3 };
		
		int powerCount = 0;
		int highestPowerChargeIndex = 0;
		int tempHighestCharge = -1;
		List<Tuple<float, float>> dealIntervals = new List<Tuple<float, float>>();
		
		// Assumes mySide is all valid first.
		for (int i = 0; i < 3; i++) {
			UIPowerButtonDragDrop powerTile = powerTiles[i];
			
			// Setup final position reference
			Vector3 endPos = powerTile.transform.position;
			endPositions.Add(endPos);

			// Setup start position
			Vector3 startPos = new Vector3(Screen.width + 80, Screen.height/2, powerTile.transform.position.z);
			startPositions.Add(startPos);
			
			// Determine whether to animate this position.
			if (powerTile.HasPower()) {
				// Strict greater-than keeps the earliest tile on ties. With no powers at all,
				// index 0 stays the highest.
				if (powerTile.PowerChargesLeft() > tempHighestCharge) {
					highestPowerChargeIndex = i;
					tempHighestCharge = powerTile.PowerChargesLeft();
				}

				powerCount++;
				powerTile.gameObject.SetActive(true);
				// Set the power tile to the starting position.
				powerTile.transform.position = startPos;
				// Hide the power text or anything else by default.
				powerTile.powerCharge.text = string.Empty;
			}

			// Calculate intervals for running
			float fromTime = i * 0.15f;
			float toTime = fromTime + 0.3f;
			dealIntervals.Add(new Tuple<float, float>(fromTime, toTime));
		}

		// Wait a little before doing power moves.
		yield return new WaitForSeconds(0.1f);

		// Describe the total duration for animating everything
		// Every power is staggered 0.15, only if there's multiple powers
		// There's 0.3 from one position to another.
		float totalDuration = 0.15f * (powerCount - 1) + 0.3f; 
		float curT = 0.0f;
		float prevT = 0.0f;

		// Run a timer, animating each of the valid ones staggered.
		while (curT < totalDuration) {
			prevT = curT;
			curT += UIUtils.DeltaTime();
			
			for (int i = 0; i < powerTiles.Count; i++) {
				// A tile is updated while its window is open and once more on the first frame past
				// its end, which snaps it exactly onto its end position. Example: at curT 0.3,
				// tile 1 is at animT (0.3 - 0.15) / 0.3 = 0.5.
				if (curT >= dealIntervals[i].Item1 && prevT < dealIntervals[i].Item2) {
					UIPowerButtonDragDrop powerTile = powerTiles[i];
					UIPowerButtonDragDrop dragDrop = powerTiles[i];
					
					// Animate
					if (curT < dealIntervals[i].Item2) {
						// Calculate animation time, which is based on duration of 0.3f;
						float animT = (curT - dealIntervals[i].Item1)/0.3f;
						powerTile.transform.position = UIUtils.EaseOutVec3(startPositions[i], endPositions[i], animT);
					} else {
						// Snap into position
						powerTile.transform.position = endPositions[i];
					}
				}
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		// Wait a bit between moving into position, and displaying charges
		yield return new WaitForSeconds(0.25f);
		
		// Fade in order the other count text ticking, save the highest charge count for last
		for (int i = 0; i < powerTiles.Count; i++) {
			// The highest-charge tile is skipped here and ticked last so the coroutine waits on
			// it. A tile with a power but zero charges keeps the empty text set above.
			if (i == highestPowerChargeIndex) {
				continue;
			}
			
			UIPowerButtonDragDrop powerTile = powerTiles[i];
			int charges = powerTile.PowerChargesLeft();
			if (charges > 0) {
				StartCoroutine(UIUtils.TickUpNumberTextField(powerTile.powerCharge, 0, charges, 12f, 0f, 3f));
			}
		}
			
		// Run the remaining number ticking, hopefully finished with other animations as well.
		UIPowerButtonDragDrop highestTile = powerTiles[highestPowerChargeIndex];
		yield return StartCoroutine(UIUtils.TickUpNumberTextField(highestTile.powerCharge, 0, highestTile.PowerChargesLeft(), 12f, 0f, 3f));
	}

	/// <summary>
	/// Releases the intro frame-rate request and the input lock, returns to NoAnimation, and then
	/// runs the first full RefreshUI.
	/// </summary>
	private void OnFirstTimeAnimationFinished()
	{
		UIManager.Instance.FrameRateManager.RemoveFrameRateRequest("FirstTimeView");
		DeactivateInputScrim();
		currentAnimationState = AnimationState.NoAnimation;
		RefreshUI();
	}

	#endregion
	
	#region "normal refresh"

	/// <summary>
	/// Path for a game already seen: rack and bag first, then a full refresh.
	/// </summary>
	private void SetPlayersInfo()
	{
		BoardMechanic.Instance.boardVisualCreation.BoardRack.RefreshLetters(lastRefreshedGame.LocalPlayer.Rack);
		RefreshBagUI();
		RefreshUI();
	}

	#endregion

	#region "options"

	/// <summary>
	/// Sets the options button's look from the popup state before OnOptionsButton toggles it. An
	/// open popup, about to close, gives the disabled sprite and unpressed state; a closed one
	/// gives the pressed look.
	/// </summary>
	public void UnselectOptionsPopup()
	{
		if (optionsPopup != null)
		{
			optionsButton.GetComponent<Image>().sprite = optionsButton.spriteState.disabledSprite;
			optionsButton.GetComponent<PressedObjectController>().OnUnpressed();
		}
		else
		{
			optionsButton.GetComponent<Image>().sprite = optionsButton.spriteState.pressedSprite;
			optionsButton.GetComponent<PressedObjectController>().OnPressed();
		}
	}

	/// <summary>
	/// Swapping needs at least 7 tiles in the bag's letter queue; below that an information popup
	/// replaces the swap popup. The options popup is closed in either case.
	/// </summary>
	public void OpenSwapPopup()
	{
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ButtonPress);
		UIManager.Instance.Close(optionsPopup);
		optionsPopup = null;
		
		Game game = GameManager.Instance.userData.currentPlayingGame;
		if (game.LetterBag.LetterQueue.Length < 7)
		{
			UIManager.Instance.OpenInformationPopup("Swap Tiles", "You cannot swap tils if there are fewer than 7 in the tile bag");
		}
		else
		{
			UIManager.Instance.ShowPopup(MenuPopups.SwapTilesPopup).GetComponent<SwapPopup>().Open(game);
		}
	}
	
	public void OnOptionsButton()
	{
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.TapOnOptions);
		CloseDetailDialog();

		UnselectOptionsPopup();
		if (optionsPopup != null)
		{
			UIManager.Instance.Close(optionsPopup);
			optionsPopup = null;
		}
		else
		{
			optionsPopup = UIManager.Instance.ShowPopup(MenuPopups.OptionsPopup).GetComponent<OptionsPopup>();
			optionsPopup.Open();
		}
	}

	#endregion

	#region "light effects"
	
	/// <summary>
	/// Pulses the champ XP meter. Over 0.2 seconds it grows to 1.5, the bar only vertically and its
	/// background uniformly, while the fill's blue channel drops to 0. It then shrinks back over
	/// 0.2 seconds with blue returning, and finally snaps to exact scale 1 and white.
	/// </summary>
	private IEnumerator DooberCollect()
	{
		float t = 0;
		float duration = 0.2f;

		while (t < duration) {
			t += Time.deltaTime;
			float sc = Mathf.Lerp(1.0f, 1.5f, t/duration);
			leftPlayerChampLevelController.gameObject.transform.localScale = new Vector3(1,sc,1);
			leftPlayerChampLevelBG.transform.localScale = new Vector3(sc,sc,1);
			leftPlayerChampLevelController.fillImage.color = new Color(1f,1f,1f- t/duration);
			yield return new WaitForEndOfFrame();
		}
		
		t = 0;
		duration = 0.2f;
		
		while (t < duration) {
			t += Time.deltaTime;

			float sc = Mathf.Lerp(1.5f, 1.0f, t/duration);
			leftPlayerChampLevelController.gameObject.transform.localScale = new Vector3(1,sc,1);
			leftPlayerChampLevelBG.transform.localScale = new Vector3(sc,sc,1);
			leftPlayerChampLevelController.fillImage.color = new Color(1f,1f,t/duration);
			yield return new WaitForEndOfFrame();
		}
		
		// Make sure it's exaclty at 1.
		leftPlayerChampLevelController.gameObject.transform.localScale = new Vector3(1,1,1);
		leftPlayerChampLevelBG.transform.localScale = new Vector3(1,1,1);
		leftPlayerChampLevelController.fillImage.color = new Color(1f, 1f, 1f);
		yield return new WaitForEndOfFrame();
	}
	#endregion

	#region "ui research"

	/// <summary>
	/// Fades from the current alpha rather than from 0, so a meter caught mid-fade carries on from
	/// where it is.
	/// </summary>
	private IEnumerator ShowChampXPMeter(float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		float curAlpha = leftPlayerChampLevelController.GetComponent<Image>().color.a;
		leftPlayerChampLevelController.gameObject.SetActive(true);
		yield return StartCoroutine(UIUtils.FadeObjectFromTo(leftPlayerChampLevelController.gameObject, curAlpha, 1f, 0.3f));
	}
	
	private IEnumerator HideChampXPMeter(float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		float curAlpha = leftPlayerChampLevelController.GetComponent<Image>().color.a;
		yield return StartCoroutine(UIUtils.FadeObjectFromTo(leftPlayerChampLevelController.gameObject, curAlpha, 0f, 0.3f));
		// The meter is deactivated only after the fade has finished.
		leftPlayerChampLevelController.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the level text and fill from the local champ's levelling status. Example: 30 XP earned
	/// of 120 required gives 0.25. Without a user the level reads "??" and the fill is 0. animate
	/// sets percent, while the other path snaps to the value.
	/// </summary>
	private void UpdateLeftPlayerChampMeter(bool animate)
	{
		if (GameManager.Instance.userData.currentPlayingGame == null)
			return;

		Player p = GameManager.Instance.userData.currentPlayingGame.LocalPlayer;

		if (p.HasUser) {
			LevellingStatus status = p.User.ChampLevels.GetChampLevel(p.Champ);
			leftPlayerChampLevel.text = status.CurrentLevel.ToString();
			if (animate) {
				leftPlayerChampLevelController.percent = status.XpEarnedSinceLastLevelUp / (float)status.XpRequirementForNextLevel;
			} else {
				leftPlayerChampLevelController.SnapPercent(status.XpEarnedSinceLastLevelUp / (float)status.XpRequirementForNextLevel);
			}
		} else {
			leftPlayerChampLevel.text = "??";
			if (animate) {
				leftPlayerChampLevelController.percent = 0;
			} else {
				leftPlayerChampLevelController.SnapPercent(0);
			}
		}

		if (!UIManager.Instance.DooberLayer.HasDoobersOfType("ChampXP")) {
			// The show and hide coroutines are started by name so they can be stopped by name,
			// here and in SpawnDoobersFromPlayButton. When no ChampXP doobers are in flight, the
			// meter is asked to hide after a delay of 7.
			StopCoroutine("ShowChampXPMeter");
			StartCoroutine("HideChampXPMeter", 7);
		}
	}

	#endregion
	
	#region "UndoRedo"

	/// <summary>
	/// Undo or shuffle, depending on canUndo. The undo path fires OnUndoTurn, then recomputes undo
	/// state, play button and activity text. The shuffle path runs the champ's shuffler and tells
	/// the rack to redraw when it finishes.
	/// </summary>
	public void OnUndoButton() {
		CloseDetailDialog();

		Game game = GameManager.Instance.userData.currentPlayingGame;
		if (canUndo)
		{
			TrackedButton.DoOnClick(TrackedButtonId.InGamePageRecallButton);
			SoundManager.PlaySoundForTrigger(SoundEffectTrigger.RevertTilesToRack);
			GameManager.Instance.eventManager.OnUndoTurn.Invoke();
			UpdateCanUndo(game);
			UpdatePlayButton(game);
			UpdateLastMoveText(game);
		}
		else
		{
			TrackedButton.DoOnClick(TrackedButtonId.InGamePageShuffleButton);
			SoundManager.PlaySoundForTrigger(SoundEffectTrigger.Shuffle);
			StartCoroutine(game.LocalPlayer.Champ.Shuffler.shuffle(game, () =>
			{
				BoardMechanic.Instance.boardVisualCreation.BoardRack.RackWasShuffled(game.LocalPlayer.Rack);
			}));
		}
	}

	public void ShowFullMoveLog()
	{
		CloseDetailDialog();
		playerActivityBgSmall.gameObject.SetActive(false);
		playerActivityBgSmallBad.gameObject.SetActive(false);
		playerActivityBgLarge.gameObject.SetActive(true);
	}

	/// <summary>
	/// The bad-state bar comes back only for an illegal move with at least one incorrect word.
	/// Other illegal states show the normal bar.
	/// </summary>
	public void HideFullMoveLog()
	{
		CloseDetailDialog();
		MoveSummary summary = lastRefreshedGame.LocalPlayer.GetProposedMove().getMoveSummary();
		bool badMove = !summary.isLegalMove && summary.incorrectWords != null && summary.incorrectWords.Count > 0;

		playerActivityBgSmall.gameObject.SetActive(!badMove);
		playerActivityBgSmallBad.gameObject.SetActive(badMove);
		playerActivityBgLarge.gameObject.SetActive(false);
	}
	#endregion

	#region "handling dialog states"

	public void CloseDetailDialog()
	{
		CloseDialog();
	}

	/// <summary>
	/// Hides the power dialog and every arrow. It then reports whether a dialog had been recorded
	/// as open, resetting dialogNumber to -1.
	/// </summary>
	private bool CloseDialog()
	{
		powerDialog.gameObject.SetActive(false);

		if(mySideSelectedpower1 != null)
			mySideSelectedpower1.HideArrow();
		if(mySideSelectedpower2 != null)
			mySideSelectedpower2.HideArrow();
		if(mySideSelectedpower3 != null)
			mySideSelectedpower3.HideArrow();
		if(theirSideSelectedpower1 != null)
			theirSideSelectedpower1.HideArrow();
		if(theirSideSelectedpower2 != null)
			theirSideSelectedpower2.HideArrow();
		if(theirSideSelectedpower3 != null)
			theirSideSelectedpower3.HideArrow();
		
		if (dialogNumber < 0)
			return false;
		dialogNumber = -1;
		return true;
	}
	#endregion

	#region "handling boosters"

	/// <summary>
	/// Tapping the button whose global number is already open closes the dialog, and any other tap
	/// replaces the contents. powerNumber is the index within the player's champ; globalPowerNumber
	/// is the page-wide id set in RefreshPlayerUI.
	/// </summary>
	public void ShowDialog(Player player, int powerNumber, int globalPowerNumber) {
		if (dialogNumber == globalPowerNumber) {
			CloseDialog();
			return;
		}

		Game game = GameManager.Instance.userData.currentPlayingGame;
		Champ champ = player.Champ;
		
		ChampPower power;
		if (player == game.LocalPlayer)
		{
			power = champ.GetPower(powerNumber);
		}
		else
		{
			power = champ.GetPower(powerNumber);
		}
		
		powerDialogTitle.text = power.powerName.ToUpper();
		powerDialog.gameObject.SetActive(true);

		dialogNumber = globalPowerNumber;
		powerDialogDescription.text = power.Description;
		SoundManager.PlaySoundForTrigger(SoundEffectTrigger.ShowBoostDialog);
	}
	#endregion

	#region "lighting effects"
	public void SetRackHighlightActive(bool active)
	{
		// A zero duration applies the change without a visible fade.
		StartCoroutine(AnimateRackHighlight(active, 0.0f));
	}

	/// <summary>
	/// Fades both overlays together between alpha 0 and 100/255 (about 0.39). Both are activated
	/// first so a fade-in can show, and after a fade-out they are deactivated.
	/// </summary>
	public IEnumerator AnimateRackHighlight(bool fadeIn, float duration)
	{
		upOverlay.SetActive(true);
		downOverlay.SetActive(true);

		float startFade = fadeIn ? 0f : 100f/255f;
		float endFade = fadeIn ? 100f/255f : 0f;

		CoroutineContainer actions = new CoroutineContainer(this, CoroutineContainer.Type.Concurrent);
		actions.AddCoroutine(UIUtils.FadeObjectFromTo(upOverlay, startFade, endFade, duration));
		actions.AddCoroutine(UIUtils.FadeObjectFromTo(downOverlay, startFade, endFade, duration));
		yield return actions.WaitForAll();

		if (!fadeIn)
		{
			upOverlay.SetActive(false);
			downOverlay.SetActive(false);
		}
	}

	#endregion

	/// <summary>
	/// Slides the power champ container horizontally within the footer's width. Example: a footer
	/// 1000 wide and a champ 200 wide give wideX -400 and leftX 400. So anchor 0 puts the container
	/// at x -400, 0.5 at 0 and 1 at 400.
	/// </summary>
	public void SetPowerChampXAnchor(float xAnchoring) {
		RectTransform powerChampRect = powerChamp.GetComponent<RectTransform>();
		RectTransform footerRect = footer.GetComponent<RectTransform>();
		float wideX = -(footerRect.rect.width - powerChampRect.rect.width)/2;
		float leftX = -wideX;
		Vector3 localPosition = powerChampContainer.transform.localPosition;
		powerChampContainer.transform.localPosition = new Vector3(Mathf.Lerp(wideX, leftX, xAnchoring), localPosition.y, localPosition.z);
	}
	
	public void PlayChampPowerAnim() {
		powerChamp.PowerAnim();
	}

	#region "emotes"
	/// <summary>
	/// Toggles the emote picker. Closing restores the rack camera and the left champ. Opening is
	/// refused with a cooldown popup once the per-turn emote limit is reached. Otherwise a copy of
	/// the left champ's image is placed over it, and the rack camera is off while the dialog is
	/// open.
	/// </summary>
	public void ShowEmoteDialog()
	{
		if(emoteDialog.activeSelf)
		{
			emoteDialog.SetActive(false);
			BoardMechanic.Instance.boardVisualCreation.BoardRack.RackCam().gameObject.SetActive(!emoteDialog.activeSelf);
			leftPlayerChamp.gameObject.SetActive(true);
			return;
		}

		Game game = GameManager.Instance.userData.currentPlayingGame;
		AnalyticsManager.Instance.TrackEmoteListViewed(game);
		if (game.LocalPlayer.EmotesSentThisTurn >= GameManager.Instance.designInformation.EmotesLimit) {
			UIManager.Instance.ShowPopup(MenuPopups.EmoteCooldownPopup);
		} else {
			emoteLeftChamp.rectTransform.sizeDelta = leftPlayerChamp.Image.rectTransform.sizeDelta;
			emoteLeftChamp.rectTransform.position = leftPlayerChamp.Get2DImage().rectTransform.position;
			emoteLeftChamp.sprite = leftPlayerChamp.Image.sprite;
			emoteLeftChamp.material = leftPlayerChamp.Image.material;
			emoteDialog.SetActive(true);
			
			// The layout group is enabled just long enough for two forced rebuilds to place the
			// option buttons, then disabled so it does not lay them out again afterwards.
			if (emoteOptionsContainer.transform.GetComponent<VerticalLayoutGroup>() != null) {
				emoteOptionsContainer.transform.GetComponent<VerticalLayoutGroup>().enabled = true;
			}
			
			LayoutRebuilder.ForceRebuildLayoutImmediate(emoteOptionsContainer.transform.GetComponent<RectTransform>());
			LayoutRebuilder.ForceRebuildLayoutImmediate(emoteOptionsContainer.transform.GetComponent<RectTransform>());
			
			if (emoteOptionsContainer.transform.GetComponent<VerticalLayoutGroup>() != null) {
				emoteOptionsContainer.transform.GetComponent<VerticalLayoutGroup>().enabled = false;
			}

			BoardMechanic.Instance.boardVisualCreation.BoardRack.RackCam().gameObject.SetActive(!emoteDialog.activeSelf);
		}
	}

	/// <summary>
	/// Wraps any angle into [0, 360): -90 gives 270, 725 gives 5 and 360 gives 0. The extra + 360
	/// is needed because % keeps the sign of a negative input.
	/// </summary>
	public float makeSafeAngle( float degrees)
	{
		return ((degrees % 360) + 360) % 360;
	}
	/// <summary>
	/// The prefab is hidden and used as a template. Each configured emote gets a clone parented
	/// beside it and recorded in emoteButtons.
	/// </summary>
	public void SetupEmoteDialog()
	{
		int curr = 0;
		emoteOptionPrefab.gameObject.SetActive(false);
		foreach(EmoteOption emote in GameManager.Instance.designInformation.emotesToDisplay)
		{
			UIEmoteButton clone = GameObject.Instantiate(emoteOptionPrefab);
			clone.gameObject.SetActive(true);
			clone.Init(this, emote.id, emote.text);
			clone.gameObject.transform.SetParent(emoteOptionPrefab.gameObject.transform.parent, false);
			emoteButtons.Add(clone);
			curr++;
		}
	}

	/// <summary>
	/// Counts the emote toward this turn's limit and queues it on the remote player's anim queue;
	/// ShowAnimations here reads only the local player's queue. It then saves without waiting,
	/// closes the picker and plays the bubble locally.
	/// </summary>
	public void Emote(string emoteId)
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		game.LocalPlayer.EmotesSentThisTurn++;
		
		EmoteAnimAction anim = new EmoteAnimAction(emoteId, game, game.LocalPlayer);
		game.RemotePlayer.AnimQueue.AddAction(anim);
		GameManager.Instance.saveStateManager.UpdateGameAndUser(game, () => {});

		emoteDialog.SetActive(false);
		BoardMechanic.Instance.boardVisualCreation.BoardRack.RackCam().gameObject.SetActive(true);

		AnalyticsManager.Instance.TrackEmoteSent(game, emoteId);
		StartCoroutine(ShowEmote(anim));
	}

	// The bubble, then the page is out of its dialogue state and refreshes what changed meanwhile
	private IEnumerator ShowEmote(AnimAction anim)
	{
		// track is false, so the analytics branch in ShowAnimAction is skipped. The state
		// ShowAnimAction set is reset below before refreshing.
		yield return StartCoroutine(ShowAnimAction(anim, 1, false));
		currentAnimationState = AnimationState.NoAnimation;
		RefreshUI();
	}
	#endregion

	#region "doobers"

	/// <summary>
	/// XP rewards also bring the champ meter into view, cancelling any pending hide.
	/// </summary>
	public void SpawnDoobersFromPlayButton(ItemGroup rewards, int quantity, float delay)
	{
		// Use the play button as the origin. We don't know where the drop location is yet.
		Vector3 playButtonPosition = normalPlay.transform.position;
		UIManager.Instance.DooberLayer.SpawnDoobers(playButtonPosition, rewards, quantity, delay);
		if (rewards.Items.ContainsKey("ChampXP")) {
			StopCoroutine("HideChampXPMeter");
			StartCoroutine("ShowChampXPMeter", 0);
		}
	}
	#endregion

	#region "tile message"

	public void UpdateUnreadMessages()
	{
		Game game = GameManager.Instance.userData.currentPlayingGame;
		// The count is the chat manager's unread total for this game's opponent.
		UpdateUnreadMessages(GameManager.Instance.userData.User.ChatManager.GetUnreadCountForUser(game.RemotePlayer.UserId));
	}

	public void UpdateUnreadMessages(int unreadCount)
	{
		unreadMsgText.text = unreadCount.ToString();
		unreadMsgContainer.SetActive(unreadCount > 0);
	}

	/// <summary>
	/// Counts for users other than this game's opponent are ignored.
	/// </summary>
	public void UpdateUnreadMessagesUser(string userId, int unreadCount)
	{
		// Check to see if it's the same side
		Game game = GameManager.Instance.userData.currentPlayingGame;
		if(game.RemotePlayer.UserId == userId)
			UpdateUnreadMessages(unreadCount);
	}

	#endregion
	
	public Vector3 GetRackStartPosition() {
		return rackStartGroove.transform.position;
	}
	
	public float GetFooterHeight() {
		return footer.GetComponent<RectTransform>().rect.height;
	}

	/// <summary>
	/// Both edges are converted into fractions of the UI camera's full orthographic height, which
	/// is twice orthographicSize. The board camera viewport is then set from the top fraction with
	/// a height of bottom minus top. Campaign games take the top edge from
	/// soloModeCameraLowerBound, other games from the game id label.
	/// </summary>
	private void SetCameraViewport() {
		// Configure camera rect to allow for pushing the camera centering up.
		float topYPos = 0f;
		if (GameManager.Instance.userData.currentPlayingGame.GameStartMode == GameStartMode.Campaign) {
			topYPos = soloModeCameraLowerBound.transform.position.y;
		} else {
			topYPos = gameIdText.transform.position.y;
		}
		
		// Find the bottom most part of the board, either activity log or footer.
		float bottomYPos = playerActivityBgSmall.transform.position.y;
		
		// If going to the group chat, this will need to be actually found, at least with a 9:16.
		// We will also need to support changing the camera viewport rect across screen changes.
		float screenHeight = UIManager.Instance.GetUiCamera().orthographicSize*2;
		float topBoundary = topYPos / screenHeight;
		float bottomBoundary = bottomYPos / screenHeight;
		
		// The camera is actually exactly the same as the UI Camera. We bias based off of whether the background
		// may extend to the edges of UI elements, such as the top bar.
		BoardCamera boardCamera = BoardMechanic.Instance.boardVisualCreation.BoardCamera;
		boardCamera.SetViewport(0f, topBoundary, 1f, bottomBoundary - topBoundary);
	}

	#region "activity log shadow"

	/// <summary>
	/// These switch the shadow alpha instantly; the fade coroutines below animate the same two
	/// images over a duration.
	/// </summary>
	public void TurnOffActivityShadow() {
		playerActivityShadow.color = new Color(1f, 1f, 1f, 0f);
		playerActivityShadowBad.color = new Color(1f, 1f, 1f, 0f);
	}

	public void TurnOnActivityShadow() {
		playerActivityShadow.color = new Color(1f, 1f, 1f, 1f);
		playerActivityShadowBad.color = new Color(1f, 1f, 1f, 1f);
	}

	public IEnumerator FadeOutActivityShadow(float duration) {
		StartCoroutine(UIUtils.FadeObjectFromTo(playerActivityShadowBad.gameObject, 1f, 0f, duration));
		yield return StartCoroutine(UIUtils.FadeObjectFromTo(playerActivityShadow.gameObject, 1f, 0f, duration));
	}

	public IEnumerator FadeInActivityShadow(float duration) {
		StartCoroutine(UIUtils.FadeObjectFromTo(playerActivityShadowBad.gameObject, 0f, 1f, duration));
		yield return StartCoroutine(UIUtils.FadeObjectFromTo(playerActivityShadow.gameObject, 0f, 1f, duration));
	}

	#endregion

	/// <summary>
	/// Slides in the power champ at anchor 0 and shows a single-button help popup. The button hides
	/// the champ, closes the popup and resets the state to NoAnimation. The first popup page is
	/// shown once the ShowPowerChamp animation has finished.
	/// </summary>
	private IEnumerator PromptFtuePlay() {
		powerChamp.gameObject.SetActive(true);
		powerChamp.SetSkin(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Skin);
		powerChamp.SetIdle(1);
		SetPowerChampXAnchor(0f);
		
		TutorialHelpPopup popup = UIManager.Instance.ShowPopup(MenuPopups.TutorialHelpPopup).GetComponent<TutorialHelpPopup>();
		popup.InitSingleButton(new List<string>{ GameManager.Instance.designInformation.FtueGamePromptPlay }, () => {
			StartCoroutine(UIUtils.PlayClampedUIAnim(animator, "HidePowerChamp"));
			UIManager.Instance.CloseIfOpenPopup(MenuPopups.TutorialHelpPopup);
			currentAnimationState = AnimationState.NoAnimation;
		});
		
		yield return new PlayAndWaitForClampedAnimation(animator, "ShowPowerChamp");
		popup.ShowNext();
	}

	private static int biggest = -1;
	/// <summary>
	/// Offers a new matchmaking game during the games FTUE, with text picked by how many FTUE games
	/// have been started. Accept claims or creates a game using the current champ's default skin
	/// and advances the FTUE counter. Its last two callbacks close the spinner and show an
	/// explanation. Decline marks the FTUE complete and saves the user. Both buttons reset the
	/// DialogueAnimation state that RefreshUI set.
	/// </summary>
	private IEnumerator CreateNewFtueGame() {
		powerChamp.gameObject.SetActive(true);
		powerChamp.SetSkin(GameManager.Instance.userData.currentPlayingGame.LocalPlayer.Skin);
		powerChamp.SetIdle(1);
		SetPowerChampXAnchor(0f);
		
		TutorialHelpPopup popup = UIManager.Instance.ShowPopup(MenuPopups.TutorialHelpPopup).GetComponent<TutorialHelpPopup>();
		// FtueGameText is indexed directly by GamesFtueNumGamesStarted, so it needs an entry for
		// every count at which this prompt can appear.
		popup.InitMultiButton(GameManager.Instance.designInformation.FtueGameText[GameManager.Instance.userData.User.GamesFtueNumGamesStarted].Item1, () => {
			User user = GameManager.Instance.userData.User;
			AnalyticsManager.Instance.TrackAcceptTutorialSmartmatch(user, user.GamesFtueNumGamesStarted + 1);
			StartCoroutine(UIUtils.PlayClampedUIAnim(animator, "HidePowerChamp"));
			UIManager.Instance.CloseIfOpenPopup(MenuPopups.TutorialHelpPopup);
			currentAnimationState = AnimationState.NoAnimation;
			UIManager.ShowSpinner();
			GameManager.Instance.saveStateManager.ClaimOrMakeMatchmakingGame((LocalGame game) => {
				game.gameDetail.LocalPlayer.SetSkin(lastRefreshedGame.LocalPlayer.Champ.DefaultSkin);
				GameManager.Instance.userData.User.MarkChampRecentlySelected(lastRefreshedGame.LocalPlayer.Champ);
				GameStarter.Instance.StartGame(game, () => {}, () => {
					UIManager.Instance.OpenInformationPopup("Error", "There was an error (1) creating your game. Please try again.", true);
				});
				GameManager.Instance.userData.User.OnGamesFtueGameStarted();
			}, () => { // No matchmaking games found
				GameManager.Instance.userData.pendingGame.LocalPlayer.SetSkin(lastRefreshedGame.LocalPlayer.Champ.DefaultSkin);
				GameManager.Instance.userData.User.MarkChampRecentlySelected(lastRefreshedGame.LocalPlayer.Champ);
				GameStarter.Instance.StartPendingGame(() => {}, () => {
					UIManager.Instance.OpenInformationPopup("Error", "There was an error (2) creating your game. Please try again.", true);
				});
				GameManager.Instance.userData.User.OnGamesFtueGameStarted();
			}, () => { // Too many smartmatch games. Double-client check here, or for network issues.
				UIManager.CloseSpinner();
				UIManager.Instance.OpenInformationPopup("SmartMatch", GameManager.Instance.designInformation.TooManySmartmatchesMessage);
			}, (reason) => { // Not able to find a new smart match game.
				UIManager.CloseSpinner();
				UIManager.Instance.OpenInformationPopup("SmartMatch", "We couldn't find a game right now. Please try again.");
			});
		}, () => {
			User user = GameManager.Instance.userData.User;
			AnalyticsManager.Instance.TrackRejectTutorialSmartmatch(user, user.GamesFtueNumGamesStarted + 1);
			StartCoroutine(UIUtils.PlayClampedUIAnim(animator, "HidePowerChamp"));
			UIManager.Instance.CloseIfOpenPopup(MenuPopups.TutorialHelpPopup);
			currentAnimationState = AnimationState.NoAnimation;
			GameManager.Instance.userData.User.OnGamesFtueComplete();
			GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, () => {});
		});
		
		yield return new PlayAndWaitForClampedAnimation(animator, "ShowPowerChamp");
		popup.ShowNext();
	}
	
	/// <summary>
	/// A drop counts as valid when the point lies below the activity bar's pivot in that bar's
	/// local space.
	/// </summary>
	public bool IsValidPowerDropPosition(Vector2 eventPosition) {
		// Only allow drag drops in the power region, below the bottom of the activity log.
		if (playerActivityBgSmall.rectTransform.InverseTransformPoint(eventPosition).y < 0) {
			return true;
		}

		return false;
	}
	
	#region "HowToPlay"
	public void OnHowToPlayButton() {
		UIManager.Instance.ShowPopup(MenuPopups.HowToPlayPopup);
	}
	#endregion

	#region "Bot"
	/// <summary>
	/// Only allowed on the local player's turn in a live game and for users permitted to bot;
	/// otherwise a popup refuses.
	/// </summary>
	public void OnBotButton() {
		Game game = GameManager.Instance.userData.currentPlayingGame;

		if (game.IsGameOver == false && game.CurrentPlayer == game.LocalPlayer && GameManager.Instance.userData.User.CanBot) {
			StartCoroutine(DoBot(game));
		} else {
			UIManager.Instance.OpenInformationPopup("No botting!", "You can't bot now!");
		}
	}

	/// <summary>
	/// Finds and plays a move automatically. Candidates must score within [10, max], where max is
	/// the opponent's lead plus 5 but never under 20. So remote 150 against local 100 gives [10,
	/// 55], and remote 80 against local 100 gives [10, 20]. Candidates must also be in the
	/// dictionary's short list, and one of them is picked at random.
	/// </summary>
	public IEnumerator DoBot(Game game) {
		MoveOption best;
		UIManager.ShowSpinner();
		string[,] grid = game.GetCurrentGrid();
		Champ champ = game.LocalPlayer.Champ;
		Dictionary<string, List<int>> lettersToIndexes = new Dictionary<string, List<int>>();
		best = default(MoveOption);
		int numFound = 0;
		bool bestAssigned = false;
		int scoreRangeMin = 10;
		int scoreRangeMax = game.RemotePlayer.Score - game.LocalPlayer.Score + 5;
		if (scoreRangeMax < 20) {
			scoreRangeMax = 20;
		}
		bool preferLongestWord = UnityEngine.Random.Range(0.0f, 100.0f) < GameManager.Instance.designInformation.PreferLongestPercent;
		DictionaryWordCheck dwc = DictionaryWordCheck.Instance;

		// Find the move
		yield return WordFinder.Instance.StartCoroutine(WordFinder.IterateAllMoveOptions(champ, grid, game.GetBonusTiles(), game.GetScoreGrid(champ), game.CurrentPlayer.Rack.AvailableLetters, (MoveOption option) => {
			bool found = option.points >= scoreRangeMin && option.points <= scoreRangeMax;
			found &= dwc.IsInShortList(option.word);
			// Reservoir sampling: the n-th equal candidate replaces best with chance 1/n, so each
			// ends up equally likely; the third, for example, wins with chance 1/3. With
			// preferLongestWord, a candidate placing more tiles restarts the count at 1 and so
			// always wins, and one placing fewer is ignored.
			if (found) {
				if (!bestAssigned) {
					numFound = 1;
					best = option;
					bestAssigned = true;
				}  else if (preferLongestWord) {
					if (option.placedIndexes.Count >= best.placedIndexes.Count) {
						if (option.placedIndexes.Count == best.placedIndexes.Count) {
							numFound++;
						} else {
							numFound = 1;
						}

						if (UnityEngine.Random.Range(0, numFound) == 0) {
							best = option;
						}
					}
				} else {
					numFound++;
					if (UnityEngine.Random.Range(0, numFound) == 0) {
						best = option;
					}
				}
			}
		}, () => {}));

		if (bestAssigned) {
			Debug.Log("[" + scoreRangeMin + "," + scoreRangeMax + "], " + numFound + " Move found! " + best.points + " " + best.word);
			WordRange wr = best.range;
			string word = best.word;
			lettersToIndexes = new Dictionary<string, List<int>>();
			// Maps each rack letter to the slot indexes holding it, with empty slots as "". Two
			// "e" tiles, for example, record both indexes.
			List<string> availableLetters = game.CurrentPlayer.Rack.Letters.ConvertAll(l => l ?? "");
			// Map of available letters to indexes.
			for (int i = 0; i < availableLetters.Count; i++) {
				string letter = availableLetters[i];
				if (lettersToIndexes.ContainsKey(letter)) {
					lettersToIndexes[letter].Add(i);
				} else {
					lettersToIndexes.Add(letter, new List<int>() { i });
				}
			}

			List<ProposedLetter> proposed = new List<ProposedLetter>();
			// Walks the word's range along its row or column and proposes only cells equal to
			// string.Empty. An upper-case letter in the word is taken from a blank " " slot, and
			// others from a slot holding the same letter. Each used index is removed, so duplicate
			// letters take different slots.
			for (int i = wr.min; i <= wr.max; i++) {
				int row = wr.isRow ? wr.rowCol : i;
				int col = wr.isRow ? i : wr.rowCol;
				if (grid[row, col] == string.Empty) {
					string letter = word.Substring(i - wr.min, 1);
					string pushedLetter = letter.ToUpper() == letter ? " " : letter;
					int lettersToIndexesIndex = lettersToIndexes[pushedLetter][0];
					lettersToIndexes[pushedLetter].RemoveAt(0);
					proposed.Add(new ProposedLetter(row, col, letter, lettersToIndexesIndex));
				}
			}
			// The tiles are moved on the rack before the save, and after the save the page goes
			// straight to the next game.
			NormalMove move = new NormalMove(game.CurrentPlayer, proposed);
			game.CurrentPlayer.Rack.MoveTilesOnRack(move);

			yield return GameManager.Instance.saveStateManager.DoApplyMoveAndSave(move, game, () => { });
			yield return new WaitForEndOfFrame();
			UIManager.CloseSpinner();
			GoToNextGame();
		} else {
			UIManager.Instance.OpenInformationPopup("BOTTING", "No viable option found :-(");
			UIManager.CloseSpinner();
		}
	}
	#endregion
}
