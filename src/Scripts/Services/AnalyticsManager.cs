/*
 * Sends the game's analytics events to the DeltaDNA SDK through one lazily created instance. The
 * SDK is started with the Firebase user id: in the constructor if a signed-in user exists, later
 * in GotUserId, or lazily inside Track. OnApplicationPause records backgrounding. On resume it
 * schedules a delayed callback that records an opened-from-background event unless the app is
 * paused again first, and it flags a new session after a long absence. Each public Track* method
 * builds an event with MakeEvent, adds parameters with AddBLParam or AddFields, and passes it to
 * Track. Track stamps app and version parameters, brings the SDK into a usable state and then
 * records the event, or logs an error if there is no user yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeltaDNA;
using Logger = DeltaDNA.Logger;
using Product = DeltaDNA.Product;
using UnityEngine;
using UnityEngine.Purchasing;

public class AnalyticsManager {
	/// <summary>
	/// Set only by StartDDNASdk and never cleared. GotUserId's StopSDK is always followed at once
	/// by StartDDNASdk, so the flag stays true across a user switch.
	/// </summary>
	private bool isSdkStarted = false;
	/// <summary>
	/// Measured in milliseconds: 1800 * 1000 = 1,800,000 ms, which is 30 minutes. A background
	/// period longer than this makes the next tracked event start a new SDK session.
	/// </summary>
	public static long NewSessionThreshold = 1800 * 1000;

	/// <summary>
	/// Delay, in seconds, handed to UIManager.ScheduleCallback on resume. The
	/// opened-from-background event waits this long, so it is dropped if the app pauses again
	/// within the window.
	/// </summary>
	public static int AppRunningThresholdSeconds = 10;
	/// <summary>
	/// Token of the pending resume callback; null means no callback is pending. Each resume creates
	/// a new token and each pause clears it, so a callback from an earlier resume finds a mismatch
	/// and does nothing.
	/// </summary>
	private string currentBackgroundResumeTimerGuid = null;

	/// <summary>
	/// Epoch milliseconds of the last recorded backgrounding. It stays 0 until the first one, and
	/// the resume check uses that to skip the session-length test.
	/// </summary>
	private long backgroundTime = 0;

	/// <summary>
	/// Raised on resume after a long background period and consumed by the next Track call, which
	/// starts the new session before recording.
	/// </summary>
	private bool needNewSession = false;

	private static AnalyticsManager instance;

	/// <summary>
	/// Runs only through the Instance getter. It reads GameManager.Instance.saveStateManager
	/// without a null check, so that object must already exist on first access.
	/// </summary>
	private AnalyticsManager(){
		// Logging level and client version are set before any StartSDK call, so they apply to the
		// first session.
		Singleton<DDNA>.Instance.SetLoggingLevel( Logger.Level.WARNING );
		Singleton<DDNA>.Instance.ClientVersion = CurrentBundleVersion.fullVersion;

		var ads = AdsManager.Instance;


		string userId = null;
		// Without a signed-in Firebase user the SDK stays unstarted. A later GotUserId, or a Track
		// call that finds a non-empty user id, starts it.
		if(GameManager.Instance.saveStateManager.FirebaseAuthManager != null && GameManager.Instance.saveStateManager.FirebaseAuthManager.user != null){
			userId = GameManager.Instance.saveStateManager.FirebaseAuthManager.user.UserId;
			StartDDNASdk (userId);
		}else{
			BLLogger.LogError("Not starting DeltaDNA before we have a userId!");
		}
	}

	/// <summary>
	/// Brackets StartSDK with two loading-step marks so LoadingTimeManager can time the start. The
	/// flag is set only after StartSDK returns.
	/// </summary>
	private void StartDDNASdk(string userId){
		LoadingTimeManager.RecordLoadingStep (LoadingStep.BeforeStartDeltaDNA);

		Singleton<DDNA>.Instance.StartSDK (userId);
		isSdkStarted = true;

		LoadingTimeManager.RecordLoadingStep (LoadingStep.AfterStartDeltaDNA);
	}

	/// <summary>
	/// pauseStatus true means going to background. Backgrounding is tracked, and its time stored,
	/// only when no resume callback is pending. A pause that arrives within
	/// AppRunningThresholdSeconds of a resume only cancels that callback, and backgroundTime keeps
	/// its older value.
	/// </summary>
	public void OnApplicationPause( bool pauseStatus ) {
		//no guarantee that we will receive this event as soon as the user opens a push,
		//so ignore logically impossible transitions (OnPause->OnPause)
		if( pauseStatus ) {
			if( currentBackgroundResumeTimerGuid == null ) {
				//app is toggling from !paused to paused
				TrackAppWasBackgrounded();
				backgroundTime = Epoch.CurrentMillsecond();
			} else {
				//canceling any running timers
			}

			//cancel resume timer
			currentBackgroundResumeTimerGuid = null;
		} else {

			// Example: backgrounded at 1,000,000 and resumed at 2,900,000. Then 1,000,000 +
			// 1,800,000 = 2,800,000, which is less than 2,900,000, so the flag is raised. Resuming
			// at 2,700,000 would not raise it. Nothing is sent here; the flag waits for the next
			// Track.
			if( backgroundTime > 0 && backgroundTime + AnalyticsManager.NewSessionThreshold < Epoch.CurrentMillsecond() ) {
				needNewSession = true;
			}

			//app is toggling from paused to !paused, and there isn't an ongoing countdown
			currentBackgroundResumeTimerGuid = System.Guid.NewGuid().ToString();
			// The lambda captures this local copy rather than the field. When it fires it compares
			// its own token against the current one.
			string myGuid = currentBackgroundResumeTimerGuid;

			UIManager.Instance.ScheduleCallback( AnalyticsManager.AppRunningThresholdSeconds,
				() => { BackgroundResumeTimerEnded( myGuid ); } );
		}
	}

	private void BackgroundResumeTimerEnded( string myGuid ) {
		// A mismatch means a pause or a later resume happened after this callback was scheduled.
		if( currentBackgroundResumeTimerGuid != myGuid ) {
			//user has re-paused app, don't track any resume events
			return;
		}

		EndBackgroundResumeTimer();
	}

	/// <summary>
	/// The token is cleared before tracking, so the callback or Track can each end the timer at
	/// most once per resume.
	/// </summary>
	private void EndBackgroundResumeTimer() {
		currentBackgroundResumeTimerGuid = null;
		TrackAppWasOpenedFromBackground();
	}

	/**
   * backend is using an asynchronous user creation process, so it may take a user a while to get their userId
   */

	public void GotUserId( string newUserId, string userNameForTracking ) { 
		// If the SDK has not started, it starts with the new id. If it has started with a
		// different id, the SDK is restarted under the new id. When an old id existed, this is
		// bracketed by userIdChangingTo, recorded under the old id, and userIdChanged, recorded
		// under the new id. The same id does nothing.
		if( isSdkStarted ) {
			//very important to ensure that you don't record any events after you call stopsdk but before you call startsdk
			if( Singleton<DDNA>.Instance.UserID != newUserId ) {
				// Captured before StopSDK, because after the restart UserID reports the new id.
				string oldUserId = Singleton<DDNA>.Instance.UserID;

				if( !string.IsNullOrEmpty( oldUserId ) ) {
					// Recorded before StopSDK, so this event is still attributed to the old user.
					TrackUserIdChangingTo( newUserId, userNameForTracking );
				}

				Singleton<DDNA>.Instance.StopSDK();
				StartDDNASdk(newUserId);

				if( !string.IsNullOrEmpty( oldUserId ) ) {
					//we're og userId will be wrong until sdk started
					TrackUserIdChanged( oldUserId, userNameForTracking );
				}
			}
		} else {

			// Not checked for empty, unlike the lazy start in Track.
			StartDDNASdk( newUserId );
		}
	}

	/// <summary>
	/// The event name is the enum member's name, so BLTrackingEvent.powerUsed becomes "powerUsed".
	/// </summary>
	private GameEvent MakeEvent( BLTrackingEvent eventType ) {
		var gameEvent = new GameEvent( eventType.ToString() );
		return gameEvent;
	}

	/// <summary>
	/// Every tracked event passes through here. It stamps three app parameters, starts the SDK
	/// lazily or begins a pending new session, then records the event or logs an error and drops
	/// it. Events are not queued for later.
	/// </summary>
	private void Track( GameEvent gameEvent ) {
		gameEvent.AddBLParam( BLParam.appId, Application.identifier );
		// appVersion takes CurrentBundleVersion.fullVersion, while clientVersion takes Unity's
		// Application.version.
		gameEvent.AddBLParam( BLParam.appVersion, CurrentBundleVersion.fullVersion );
		gameEvent.AddBLParam( BLParam.clientVersion, Application.version );

		//do NOT change this part of the method; we need to ensure that we're in a sane analytics state before sending ANY analytics event

		if( !isSdkStarted ) {
			// Lazy start only happens with a non-empty Firebase user id. Otherwise isSdkStarted
			// stays false and the event below is dropped.
			if(GameManager.Instance.saveStateManager.FirebaseAuthManager != null && GameManager.Instance.saveStateManager.FirebaseAuthManager.user != null){
				var userId = GameManager.Instance.saveStateManager.FirebaseAuthManager.user.UserId;
				if(!string.IsNullOrEmpty(userId)){
					StartDDNASdk(userId);
				}
			}

		} else {
			// The new-session check runs only in the already-started branch. If this call just
			// started the SDK lazily, needNewSession stays raised until the next Track.
			if( needNewSession ) {
				Singleton<DDNA>.Instance.NewSession();
				// Cleared before EndBackgroundResumeTimer, because that method calls Track again.
				// With the flag already false, the nested call does not re-enter this block.
				needNewSession = false;
				// A resume callback still pending when the new session begins is ended here. The
				// opened-from-background event is recorded in the new session ahead of the current
				// event, and the later callback finds a null token and does nothing.
				if( currentBackgroundResumeTimerGuid != null ) {
					EndBackgroundResumeTimer();
				}
			}
		}


		// Checked again so that an SDK started lazily above lets this same event be recorded.
		if( isSdkStarted ) {
			// Debug line: user id, session id, event name, then key:value pairs in sorted key
			// order so the output is stable.
			string verboseDebugMessage = "TRACK: " + Singleton<DDNA>.Instance.UserID + " " +
			                             Singleton<DDNA>.Instance.SessionID + " " + gameEvent.Name;

			Dictionary<string, object> dictionary = gameEvent.parameters.AsDictionary();
			List<string> keys = new List<string>( dictionary.Keys );
			keys.Sort();

			foreach( string key in keys ) {
				verboseDebugMessage += " " + key + ":" + dictionary[key];
			}

			Singleton<DDNA>.Instance.RecordEvent( gameEvent );
		} else {
			// The event is discarded; only its name is logged.
			Debug.LogError( "Attempting to track event {eventName} before we have a UserId".Replace("{eventName}", gameEvent.Name) );
		}
	}

	/// <summary>
	/// Converts an item group's display items into a DeltaDNA Product. Currency items become
	/// virtual currency: "HardCurrency" is tagged "PREMIUM" and any other currency "GRIND". Other
	/// items are added with their Type. Example: 50 HardCurrency gives
	/// AddVirtualCurrency("HardCurrency", "PREMIUM", 50).
	/// </summary>
	Product GetProduct( ItemGroup group ) {
		Product product = new Product();
		foreach( Tuple<Item, int> item in group.GetItemsDisplay() ) {
			Item itemData = item.Item1;

			if( itemData.Type == "Currency" ) {
				if( itemData.ItemId == "HardCurrency" ) {
					product.AddVirtualCurrency( itemData.ItemId, "PREMIUM", item.Item2 );
				} else {
					product.AddVirtualCurrency( itemData.ItemId, "GRIND", item.Item2 );
				}
			} else {
				product.AddItem( itemData.ItemId, itemData.Type, item.Item2 );
			}
		}
		return product;
	}

	/// <summary>
	/// Builds the money-spent side of a store purchase from the purchased product's ISO currency
	/// code and localized price, passed through Product.ConvertCurrency for that code.
	/// </summary>
	Product GetProduct( PurchaseEventArgs args ) {
		var product = new Product();
		product.SetRealCurrency( args.purchasedProduct.metadata.isoCurrencyCode,
			Product.ConvertCurrency( args.purchasedProduct.metadata.isoCurrencyCode,
				args.purchasedProduct.metadata.localizedPrice ) );

		return product;
	}

	public void TrackAppWasOpenedFromBackground() {
		Track(MakeEvent( BLTrackingEvent.appWasOpenedFromBackground));
	}

	public void TrackAppWasBackgrounded() {
		Track(MakeEvent( BLTrackingEvent.appWasBackgrounded));
	}
	/// <summary>
	/// The enum member's name is sent as stateID.
	/// </summary>
	public void TrackEnterSignInState( BLEnterSignInState stateId ) {
		Track( MakeEvent( BLTrackingEvent.enterSignInState ).AddBLParam( BLParam.stateID, stateId.ToString() ) );
	}

	/**
   * this indicates that the effort to login/create account is completely done
   * we're either taking the player to the world page or the game page 
   */

	public void TrackSignInComplete( BLSignInCompleteState stateId ) {
		Track( MakeEvent( BLTrackingEvent.signInComplete ).AddBLParam( BLParam.stateID, stateId.ToString() ) );
	}
	/// <summary>
	/// The state id is passed through as given, alongside the user's fields.
	/// </summary>
	public void TrackShowNuxSlide( User user, string stateId ) {
		Track( MakeEvent( BLTrackingEvent.showNuxSlide )
			.AddBLParam( BLParam.stateID, stateId )
			.AddFields(user)
		);
	}

	public void TrackShowChooseStarterChamp( User user ) {
		Track( MakeEvent( BLTrackingEvent.showChooseStarterChamp )
			.AddFields(user)
		);
	}

	/// <summary>
	/// The received product is one unit of the champ's item definition, looked up by ChampId. Level
	/// and lifetime XP come from the user's ChampLevels entry for that champ.
	/// </summary>
	public void TrackChooseStarterChamp( User user, Champ chosenChamp ) {
		var products = new Product();
		var cdefChamp = GameManager.Instance.itemManager.getItemById( chosenChamp.ChampId );
		products.AddItem( cdefChamp.ItemId, cdefChamp.Type, 1 );

		Track( MakeEvent( BLTrackingEvent.chooseStarterChamp )
			.AddFields(user)	
			.AddBLParam( BLParam.champID, chosenChamp.ChampId )
			.AddBLParam( BLParam.champLevel, user.ChampLevels.GetChampLevel( chosenChamp ).CurrentLevel )
			.AddBLParam( BLParam.champXp, user.ChampLevels.GetChampLevel( chosenChamp ).LifetimeXpEarned )
			.AddBLParam( BLParam.productsReceived, products )
		);
	}

	/// <summary>
	/// isTutorial is true while the user has no starter champ yet.
	/// </summary>
	public void TrackEnterTutorialStep( User user, Champ champ, string stepName ) {
		Track( MakeEvent( BLTrackingEvent.enterTutorialStep )
			.AddFields( user )
			.AddBLParam( BLParam.champID, champ.ChampId )
			.AddBLParam( BLParam.stateID, stepName )
			.AddBLParam( BLParam.isTutorial, !user.HasStarterChamp )
		);
	}

	public void TrackSkipTutorial( User user, Champ champ, string stepName ) {
		Track( MakeEvent( BLTrackingEvent.skipTutorial )
			.AddFields( user )
			.AddBLParam( BLParam.champID, champ.ChampId )
			.AddBLParam( BLParam.stateID, stepName )
			.AddBLParam( BLParam.isTutorial, !user.HasStarterChamp )
		);
	}

	public void TrackTutorialUXStep( User user, Champ champ, string state ) {
		Track( MakeEvent( BLTrackingEvent.tutorialUXStep )
			.AddFields( user )
			.AddBLParam( BLParam.champID, champ.ChampId )
			.AddBLParam( BLParam.stateID, state ) 
		);
	}

	/// <summary>
	/// Same payload as TrackChooseStarterChamp, under the autoAssignedStarterChamp event name.
	/// </summary>
	public void TrackChampAutoAssigned( User user, Champ champAssigned ) {
		var products = new Product();
		var cdefChamp = GameManager.Instance.itemManager.getItemById( champAssigned.ChampId );
		products.AddItem( cdefChamp.ItemId, cdefChamp.Type, 1 );

		Track( MakeEvent( BLTrackingEvent.autoAssignedStarterChamp )
			.AddFields(user)
			.AddBLParam( BLParam.champID, champAssigned.ChampId )
			.AddBLParam( BLParam.champLevel, user.ChampLevels.GetChampLevel( champAssigned ).CurrentLevel )
			.AddBLParam( BLParam.champXp, user.ChampLevels.GetChampLevel( champAssigned ).LifetimeXpEarned )
			.AddBLParam( BLParam.productsReceived, products )
		);
	}

	/// <summary>
	/// The game number travels as a string in stateID, here and in the reject variant.
	/// </summary>
	public void TrackAcceptTutorialSmartmatch( User user, int gameNum ) {
		Track( MakeEvent( BLTrackingEvent.acceptTutorialSmartmatch )
			.AddFields( user )
			.AddBLParam( BLParam.stateID, gameNum.ToString() )
		);
	}

	public void TrackRejectTutorialSmartmatch( User user, int gameNum ) {
		Track( MakeEvent( BLTrackingEvent.rejectTutorialSmartmatch )
			.AddFields( user )
			.AddBLParam( BLParam.stateID, gameNum.ToString() )
		);
	}

	public void TrackRequestBuyIAP( User user, string productId ) {
		Track(MakeEvent( BLTrackingEvent.requestBuyIAP )
			.AddFields(user)
			.AddBLParam(BLParam.productID, productId)
		);
	}

	/// <summary>
	/// Recorded as a transaction: received is the offer's items, spent is the real-money amount
	/// from store metadata, and the store's transaction ID is attached.
	/// </summary>
	public void TrackConsummableIapComplete( User user, IapOffer iapOffer, PurchaseEventArgs args ) {
		Track( MakeEvent( BLTrackingEvent.transaction ).AddFields( user )
			.AddBLParam( BLParam.productID, iapOffer.ProductId )
			.AddBLParam( BLParam.productsReceived, GetProduct( iapOffer.Items ) )
			.AddBLParam( BLParam.productsSpent, GetProduct( args ) )
			.AddBLParam( BLParam.transactionType, "PURCHASE" )
			.AddBLParam( BLParam.transactionName, "IAP" )
			.AddBLParam( BLParam.transactionID, args.purchasedProduct.transactionID )
		);

	}

	public void TrackIapFailed( User user, string productId, PurchaseFailureReason reason ) {
		// A user cancellation is sent as purchaseInProgress; every other reason is sent as
		// buyIAPFailed. Both carry the reason's name in errorInfo.
		Track( MakeEvent( reason == PurchaseFailureReason.UserCancelled ? BLTrackingEvent.purchaseInProgress : BLTrackingEvent.buyIAPFailed )
			.AddFields( user )
			.AddBLParam( BLParam.productID, productId )
			.AddBLParam( BLParam.errorInfo, reason.ToString() )
		);
	}

	public void TrackTabTapped( User user, BottomBarTab selectedTab ) {
		Track( MakeEvent( BLTrackingEvent.tabTapped )
			.AddFields( user )
			.AddBLParam( BLParam.tabID, selectedTab.ToString() )
		);
	}

	public void TrackShopTabTapped( User user, string tabId ) {
		Track( MakeEvent( BLTrackingEvent.shopTabTapped )
			.AddFields( user )
			.AddBLParam( BLParam.tabID, tabId )
		);
	}

	public void TrackBannerTapped( User user, string bannerId ) {
		Track( MakeEvent( BLTrackingEvent.bannerTapped )
			.AddFields( user )
			.AddBLParam( BLParam.bannerID, bannerId )
		);
	}

	public void TrackInviteTapped( User user ) {
		Track( MakeEvent( BLTrackingEvent.inviteButtonTapped )
			.AddFields( user )
		);
	}

	/// <summary>
	/// stateID carries the champ id and tabID the fixed "Champs"; the outfit variant below uses the
	/// skin id and "Outfits".
	/// </summary>
	public void TrackShopChampTapped( User user, Champ champ ) {
		Track( MakeEvent( BLTrackingEvent.shopChampTapped )
			.AddFields( user )
			.AddBLParam( BLParam.stateID, champ.ChampId )
			.AddBLParam( BLParam.tabID, "Champs" )
		);
	}

	public void TrackShopOutfitTapped( User user, Skin outfit ) {
		Track( MakeEvent( BLTrackingEvent.shopOutfitTapped )
			.AddFields( user )
			.AddBLParam( BLParam.stateID, outfit.SkinId )
			.AddBLParam( BLParam.tabID, "Outfits" )
		);
	}

	/// <summary>
	/// buttonID carries the originating page's enum name; tabID is chosen by currency kind.
	/// </summary>
	public void TrackIapButtonsTapped( User user, MenuPages originatingPage, bool isHardCurrency ) {
		Track( MakeEvent( BLTrackingEvent.iapButtonsTapped )
			.AddFields( user )
			.AddBLParam( BLParam.buttonID, originatingPage.ToString() )
			.AddBLParam( BLParam.tabID, isHardCurrency ? "HardCurrency" : "SoftCurrency" )
		);
	}

	public void TrackNotEnoughCurrencyShown( User user, string thingBeingBoughtId, string buyButtonLocation ) {
		Track( MakeEvent( BLTrackingEvent.notEnoughCurrencyShown )
			.AddFields( user )
			.AddBLParam( BLParam.stateID, thingBeingBoughtId )
			.AddBLParam( BLParam.tabID, buyButtonLocation )
		);
	}

	/// <summary>
	/// No user fields are added; GotUserId calls this right after the SDK restarts under the new
	/// id.
	/// </summary>
	public void TrackUserIdChanged( string oldUserId, string userName ) {
		Track( MakeEvent( BLTrackingEvent.userIdChanged )
			.AddBLParam( BLParam.previousUserId, oldUserId )
			.AddBLParam( BLParam.myUserName, userName ) );
	}

	public void TrackUserIdChangingTo( string newUserId, string userName ) {
		Track( MakeEvent( BLTrackingEvent.userIdChangingTo )
			.AddBLParam( BLParam.newUserId, newUserId )
			.AddBLParam( BLParam.myUserName, userName )
		);
	}

	public void TrackPowerUsed( Game game, int powerNumber ) {
		Track( MakeEvent( BLTrackingEvent.powerUsed )
			.AddFields( game )
			.AddBLParam( BLParam.powerNumber, powerNumber )
		);
	}

	public void TrackEmoteListViewed( Game game ) {
		Track( MakeEvent( BLTrackingEvent.emoteListViewed )
			.AddFields( game )
		);
	}

	public void TrackEmoteSent( Game game, string emoteId ) {
		Track( MakeEvent( BLTrackingEvent.emoteSent )
			.AddFields( game )
			.AddBLParam( BLParam.emoteID, emoteId )
		);
	}

	/// <summary>
	/// Only end-turn moves produce an event; other moves return without tracking. moveType is the
	/// runtime type name. NormalMove adds its move summary, and products are attached only when a
	/// reward is given.
	/// </summary>
	public void TrackMakeMove( Game game, Move move, ItemGroup reward ) {
		if( move.IsEndTurnMove ) {
			
			GameEvent gameEvent = MakeEvent( BLTrackingEvent.makeMove ).AddFields( game );
			gameEvent.AddBLParam( BLParam.moveType, move.GetType().ToString() );

			var typedMove = move as NormalMove;

			if(typedMove != null){
				gameEvent.AddFields(typedMove.getMoveSummary());
			}

			if( reward != null ) {
				gameEvent.AddBLParam( BLParam.productsReceived, GetProduct( reward ) );
			}

			Track( gameEvent );
		}
	}

	public void TrackChatButtonTapped( Game game ) {
		Track( MakeEvent( BLTrackingEvent.chatButtonTapped )
			.AddFields( game )
		);
	}

	public void TrackChatSent( User user, string theirUserName, string theirUserId ) {
		GameEvent gameEvent = MakeEvent( BLTrackingEvent.chatSent );
		gameEvent.AddFields( user );
		gameEvent.AddBLParam( BLParam.theirUserID, theirUserId );
		gameEvent.AddBLParam( BLParam.theirUsername, theirUserName );

		Track( gameEvent );
	}

	/// <summary>
	/// Game fields take precedence over user fields. If both are null, only the champ id, when
	/// given, the button id and Track's stamps are sent.
	/// </summary>
	public void TrackUIButtonTapped( User user, Game game, Champ champ, TrackedButtonId trackedButtonId ) {
		GameEvent gameEvent = MakeEvent( BLTrackingEvent.uiButtonTapped );
		if( game != null ) {
			gameEvent.AddFields( game );
		} else if( user != null ) {
			gameEvent.AddFields( user );
		}

		if( champ != null ) {
			gameEvent.AddBLParam( BLParam.champID, champ.ChampId );
		}

		gameEvent.AddBLParam( BLParam.buttonID, trackedButtonId.ToString() );

		Track( gameEvent );
	}

	public void TrackUserNameSearched( User user, string searchTerm ) {
		Track( MakeEvent( BLTrackingEvent.userNameSearched )
			.AddFields( user )
			.AddBLParam( BLParam.searchTerm, searchTerm )
		);
	}

	public void TrackChampLevelUp( User user, Champ champ, ItemGroup rewards ) {
		
		Track( MakeEvent( BLTrackingEvent.champLevelup )
			.AddFields( user )
			.AddBLParam( BLParam.champID, champ.ChampId )
			.AddBLParam( BLParam.champLevel, user.ChampLevels.GetChampLevel( champ ).CurrentLevel )
			.AddBLParam( BLParam.champXp, user.ChampLevels.GetChampLevel( champ ).LifetimeXpEarned )
			.AddBLParam( BLParam.productsReceived, GetProduct( rewards ) )
	);
	}

	public void TrackInitiateMatch( Game game, string matchType ) {
		Track( MakeEvent( BLTrackingEvent.initiateMatch )
			.AddFields( game )
		);
	}

	public void TrackJoinMatch( Game game, string matchType ) {
		Track( MakeEvent( BLTrackingEvent.joinMatch )
			.AddFields( game )
		);
	}

	/// <summary>
	/// Records three events in order: rejectMatch, joinMatch and completeMatch. The outcome
	/// compares the summary's winLossStatus with each player's user id and "draw", with
	/// theyDeclined fixed false and didDecline fixed true.
	/// </summary>
	public void TrackRejectMatch( GameSummary game ) {
		Track( MakeEvent( BLTrackingEvent.rejectMatch )
			.AddFields( game )
		);

		Track( MakeEvent( BLTrackingEvent.joinMatch )
			.AddFields( game )
		);

		bool didWin = game.winLossStatus == game.LocalPlayer.UserId;
		bool didTie = game.winLossStatus == "draw";
		bool didLose = game.winLossStatus == game.RemotePlayer.UserId;
		bool didResign = game.LocalPlayer.DidResign;
		bool theyDeclined = false;
		bool didDecline = true;

		Track( MakeEvent( BLTrackingEvent.completeMatch )
			.AddFields( game )
			.AddBLParam( BLParam.didWin, didWin )
			.AddBLParam( BLParam.didTie, didTie )
			.AddBLParam( BLParam.didLose, didLose )
			.AddBLParam( BLParam.didResign, didResign )
			.AddBLParam( BLParam.didTheyDecline, theyDeclined )
			.AddBLParam( BLParam.didDecline, didDecline )
		);
	}

	/// <summary>
	/// WinLossStatus is compared with each player's user id, "draw" and "Rejected". Example:
	/// "Rejected" with remote player number 2 sets theyDeclined. With remote player number 1 it
	/// sets didDecline. Win, tie and lose stay false in both cases.
	/// </summary>
	public void TrackCompleteMatch( Game game ) {
		bool didWin = game.WinLossStatus == game.LocalPlayer.UserId;
		bool didTie = game.WinLossStatus == "draw";
		bool didLose = game.WinLossStatus == game.RemotePlayer.UserId;
		bool didResign = game.LocalPlayer.DidResign;
		bool theyDeclined = (game.WinLossStatus == "Rejected") && (game.RemotePlayer.PlayerNumber == 2);
		bool didDecline = (game.WinLossStatus == "Rejected") && (game.RemotePlayer.PlayerNumber == 1);

		Track( MakeEvent( BLTrackingEvent.completeMatch )
			.AddFields( game )
			.AddBLParam( BLParam.didWin, didWin )
			.AddBLParam( BLParam.didTie, didTie )
			.AddBLParam( BLParam.didLose, didLose )
			.AddBLParam( BLParam.didResign, didResign )
			.AddBLParam( BLParam.didTheyDecline, theyDeclined )
			.AddBLParam( BLParam.didDecline, didDecline )
		);
	}

	public void TrackArchiveMatch( GameSummary game, bool wasAutomatic ) {
		Track( MakeEvent( BLTrackingEvent.archiveMatch )
			.AddFields( game )
			.AddBLParam( BLParam.wasAutomatic, wasAutomatic )
		);
	}

	public void TrackNudgeSent( GameSummary game ) {
		Track( MakeEvent( BLTrackingEvent.nudgeSent )
			.AddFields( game )
		);
	}

	public void TrackObjectiveStarted( User user, ObjectiveProgress progress ) {
		Track( MakeEvent( BLTrackingEvent.objectiveStarted )
			.AddFields( user )
			.AddBLParam( BLParam.objectiveID, progress.Objective.Id )
		);
	}

	/// <summary>
	/// Unlike started and failed, completion also sends the objective's reward as products
	/// received.
	/// </summary>
	public void TrackObjectiveCompleted( User user, ObjectiveProgress progress ) {
		Track( MakeEvent( BLTrackingEvent.objectiveCompleted )
			.AddFields( user )
			.AddBLParam( BLParam.objectiveID, progress.Objective.Id )
			.AddBLParam( BLParam.productsReceived, GetProduct( progress.Objective.Reward ) )
		);
	}

	public void TrackObjectiveFailed( User user, ObjectiveProgress progress ) {
		Track( MakeEvent( BLTrackingEvent.objectiveFailed )
			.AddFields( user )
			.AddBLParam( BLParam.objectiveID, progress.Objective.Id )
		);
	}

	/// <summary>
	/// Both sides go through the ItemGroup conversion, so in-game prices appear as virtual
	/// currency. There is no product or transaction ID, unlike the IAP transaction.
	/// </summary>
	public void TrackShopOfferBought( User user, ShopOffer offer ) {
		Track( MakeEvent( BLTrackingEvent.transaction ).AddFields( user )
			.AddBLParam( BLParam.productsReceived, GetProduct( offer.Items ) )
			.AddBLParam( BLParam.productsSpent, GetProduct( offer.Prices ) )
			.AddBLParam( BLParam.transactionType, "PURCHASE" )
			.AddBLParam( BLParam.transactionName, "Shop" )
		);
	}

	/// <summary>
	/// Champ level and XP are read for the skin's champ, not a separately passed champ.
	/// </summary>
	public void TrackEquipOutfit( User user, Skin skin ) {
		Track( MakeEvent( BLTrackingEvent.equipOutfit )
			.AddFields( user )
			.AddBLParam( BLParam.champID, skin.Champ.ChampId ) 
			.AddBLParam( BLParam.champLevel, user.ChampLevels.GetChampLevel( skin.Champ ).CurrentLevel )
			.AddBLParam( BLParam.champXp, user.ChampLevels.GetChampLevel( skin.Champ ).LifetimeXpEarned )
			.AddBLParam( BLParam.outfitId, skin.SkinId )
	);
	}

	/// <summary>
	/// The stack trace is captured here with Unity's StackTraceUtility, so it shows this call site.
	/// </summary>
	public void TrackErrorShown( string errorTitle, string errorInfo, string errorMessage, string errorLink ) {
		Track( MakeEvent( BLTrackingEvent.errorShown )
			.AddBLParam( BLParam.errorTitle, errorTitle )
			.AddBLParam( BLParam.errorInfo, errorInfo )
			.AddBLParam( BLParam.errorMessage, errorMessage )
			.AddBLParam( BLParam.errorLink, errorLink )
			.AddBLParam( BLParam.errorStackTrace, StackTraceUtility.ExtractStackTrace() )
		);
	}

	/// <summary>
	/// Shares the longSpinner event name with TrackLongSpinnerClosed; errorTitle "LongSpinner"
	/// versus "SpinnerClosed" tells them apart.
	/// </summary>
	public void TrackLongSpinner( string errorStackTrace ) {
		Track( MakeEvent( BLTrackingEvent.longSpinner )
			.AddBLParam( BLParam.errorTitle, "LongSpinner" )
			.AddBLParam( BLParam.errorStackTrace, errorStackTrace )
		);
	}

	/// <summary>
	/// The duration is sent as text in errorInfo.
	/// </summary>
	public void TrackLongSpinnerClosed( string errorStackTrace, float totalDuration ) {
		Track( MakeEvent( BLTrackingEvent.longSpinner )
			.AddBLParam( BLParam.errorTitle, "SpinnerClosed" )
			.AddBLParam( BLParam.errorInfo, totalDuration.ToString() )
			.AddBLParam( BLParam.errorStackTrace, errorStackTrace )
		);
	}

	public void TrackStoryModeShown( User user, string buttonId ) {
		Track( MakeEvent( BLTrackingEvent.storyModeShown )
			.AddFields( user )
			.AddBLParam( BLParam.buttonID, buttonId )
		);
	}

	public void TrackStoryModeAccept( User user ) {
		Track( MakeEvent( BLTrackingEvent.storyModeAccepted )
			.AddFields( user )
		);
	}

	public void TrackStoryModeReject( User user ) {
		Track( MakeEvent( BLTrackingEvent.storyModeRejected )
			.AddFields( user )
		);
	}

	/// <summary>
	/// User fields are added after the timing parameters, the same order as TrackLoadingTime.
	/// </summary>
	public void TrackLoadingStepTime( User user, string loadingStep, float timeSinceStartup, float timeSinceLastStep ) {
		Track( MakeEvent( BLTrackingEvent.loadingStepTime )
			.AddBLParam( BLParam.loadingStep, loadingStep )
			.AddBLParam( BLParam.realTimeSinceStartup, timeSinceStartup )
			.AddBLParam( BLParam.realTimeSinceLastStep, timeSinceLastStep )
			.AddFields( user )
		);
	}

	public void TrackLoadingTime(User user, float timeSinceStartup, string activePage){
		Track( MakeEvent( BLTrackingEvent.loadingTime )
			.AddBLParam( BLParam.activePage, activePage )
			.AddBLParam( BLParam.realTimeSinceStartup, timeSinceStartup )
			.AddFields( user )
		);
	}

	public void TrackSecondChampFeatureStarted(User user){
		Track(MakeEvent(BLTrackingEvent.secondChampFeatureStarted)
			.AddFields(user)
		);
	}

	public void TrackSecondChampFeatureOpened(User user){
		Track(MakeEvent(BLTrackingEvent.secondChampFeatureOpened)
			.AddFields(user)
		);
	}

	/// <summary>
	/// The day number goes into stateID as text, as in the day-move and day-completed events.
	/// </summary>
	public void TrackSecondChampDayStarted(User user, int day){
		Track(MakeEvent(BLTrackingEvent.secondChampDayStarted)
			.AddFields(user)
			.AddBLParam(BLParam.stateID, day.ToString())
		);
	}

	public void TrackSecondChampDayMoveMade(User user, int day){
		Track(MakeEvent(BLTrackingEvent.secondChampDayMoveMade)
			.AddFields(user)
			.AddBLParam(BLParam.stateID, day.ToString())
		);
	}

	public void TrackSecondChampDayCompleted(User user, int day){
		Track(MakeEvent(BLTrackingEvent.secondChampDayCompleted)
			.AddFields(user)
			.AddBLParam(BLParam.stateID, day.ToString())
		);
	}

	public void TrackSecondChampPicked(User user, Champ champ){
		Track(MakeEvent(BLTrackingEvent.secondChampPicked)
			.AddFields(user)
			.AddBLParam( BLParam.champID, champ.ChampId )

		);
	}

	public void TrackSoloMapOpened( User user, CampaignConfig campaign ) {
		Track( MakeEvent( BLTrackingEvent.soloMapOpened )
			.AddFields( user )
			.AddBLParam( BLParam.mapId, campaign.campaignId )
		);
	}

	public void TrackSoloMapBackButtonTapped( User user, CampaignConfig campaign ) {
		Track( MakeEvent( BLTrackingEvent.soloMapBackButtonTapped )
			.AddFields( user )
			.AddBLParam( BLParam.mapId, campaign.campaignId )
		);
	}

	/// <summary>
	/// Without progress for this campaign, the node index and level number stay -1. buttonID is
	/// then "-1" and stateID empty. With progress, stateID is the name of the node's state at the
	/// campaign's index for this level.
	/// </summary>
	public void TrackSoloMapNodeTapped( User user, CampaignConfig campaign, CampaignLevelNode level ) {
		int nodeIndex = -1;
		int levelNumber = -1;
		CampaignProgress progression = user.campaignProgress.GetProgressForCampaign(campaign.campaignId);
		if(progression != null){
			nodeIndex = campaign.GetNodeIndex(level);
			levelNumber = campaign.GetLevelNumber(level);
		}
		Track( MakeEvent( BLTrackingEvent.soloMapNodeTapped )
			.AddFields( user )
			.AddBLParam( BLParam.mapId, campaign.campaignId )
			.AddBLParam( BLParam.buttonID, levelNumber.ToString() )
			.AddBLParam( BLParam.stateID, progression != null ? progression.GetStateForNodeIndex(nodeIndex).ToString() : string.Empty )
		);
	}

	/// <summary>
	/// The cost goes into stateID as text, next to the level number in buttonID.
	/// </summary>
	public void TrackSoloMapNodeTimerSkipped( User user, CampaignConfig campaign, int levelNumber, int cost) {
		Track( MakeEvent( BLTrackingEvent.soloMapNodeTimerSkipped )
	        .AddFields( user )
        	.AddBLParam( BLParam.mapId, campaign.campaignId )
     		.AddBLParam( BLParam.buttonID, levelNumber.ToString() )
			.AddBLParam( BLParam.stateID, cost.ToString() )
		);   
	}

	/// <summary>
	/// Uses game fields through AddGameFields instead of user fields; the failed, wins and
	/// buy-more-turns events do the same.
	/// </summary>
	public void TrackSoloMapNodeStarted( CampaignConfig campaign, CampaignLevelNode level, Game game ) {
		Track( MakeEvent( BLTrackingEvent.soloMapNodeStarted )
			.AddGameFields( game )
			.AddBLParam( BLParam.mapId, campaign.campaignId )
			.AddBLParam( BLParam.buttonID, campaign.GetLevelNumber( level ).ToString() ) );
	}

	/// <summary>
	/// points carries the local player's score at the time of failure.
	/// </summary>
	public void TrackSoloMapNodeFailed( CampaignConfig campaign, CampaignLevelNode level, Game game ) {
		Track( MakeEvent( BLTrackingEvent.soloMapNodeFailed )
			.AddGameFields( game )
			.AddBLParam( BLParam.mapId, campaign.campaignId )
			.AddBLParam( BLParam.buttonID, campaign.GetLevelNumber( level ).ToString() )
			.AddBLParam( BLParam.points, game.LocalPlayer.Score ) );
	}

	public void TrackSoloMapNodeWins( CampaignConfig campaign, CampaignLevelNode level, Game game ) {
		Track( MakeEvent( BLTrackingEvent.soloMapNodeWins )
			.AddGameFields( game )
			.AddBLParam( BLParam.mapId, campaign.campaignId )
			.AddBLParam( BLParam.buttonID, campaign.GetLevelNumber( level ).ToString() )
			.AddBLParam( BLParam.points, game.LocalPlayer.Score ) );
	}

	/// <summary>
	/// buttonID carries the chest node's id, and its reward is sent as products received.
	/// </summary>
	public void TrackSoloMapChestOpened( User user, CampaignConfig campaign, CampaignTreasureNode node ) {
		Track( MakeEvent( BLTrackingEvent.soloMapChestOpened )
			.AddFields( user )
			.AddBLParam( BLParam.mapId, campaign.campaignId )
			.AddBLParam( BLParam.buttonID, node.nodeId )
			.AddBLParam( BLParam.productsReceived, GetProduct( node.reward ) )
		);
	}


	/// <summary>
	/// The turn-purchase cost goes into stateID as text.
	/// </summary>
	public void TrackSoloMapBuyMoreTurns( CampaignConfig campaign, CampaignLevelNode level, Game game, int cost ) {
		Track( MakeEvent( BLTrackingEvent.soloMapBuyMoreTurns )
			.AddGameFields( game )
			.AddBLParam( BLParam.mapId, campaign.campaignId )
			.AddBLParam( BLParam.buttonID, campaign.GetLevelNumber( level ).ToString() )
			.AddBLParam( BLParam.stateID, cost.ToString() ) );
	}

	/// <summary>
	/// Ad failures carry the error text in errorInfo; the other ad events send user fields only.
	/// </summary>
	public void TrackInterstitialAdFailed(User user, string error ){
		Track(MakeEvent(BLTrackingEvent.interstitialAdFailed)
			.AddFields(user)
			.AddBLParam(BLParam.errorInfo, error)		
		);
	}

	public void TrackInterstitialAdWatched(User user){
		Track(MakeEvent(BLTrackingEvent.interstitialAdWatched)
			.AddFields(user)
		);
	}

	public void TrackInterstitialAdClicked(User user){
		Track(MakeEvent(BLTrackingEvent.interstitialAdClicked)
			.AddFields(user)
		);
	}

	public void TrackRewardAdRequested(User user){
		Track(MakeEvent(BLTrackingEvent.rewardAdRequested)
			.AddFields(user)
		);
	}

	public void TrackRewardAdFailed(User user, string error){
		Track(MakeEvent(BLTrackingEvent.rewardAdFailed)
			.AddFields(user)
			.AddBLParam(BLParam.errorInfo, error)
		);
	}

	public void TrackRewardAdShown(User user){
		Track(MakeEvent(BLTrackingEvent.rewardAdShown)
			.AddFields(user)
		);
	}

	/// <summary>
	/// The reward group is converted with GetProduct before being attached.
	/// </summary>
	public void TrackRewardAdWatched(User user, ItemGroup reward){
		Track(MakeEvent(BLTrackingEvent.rewardAdWatched)
			.AddFields(user)
			.AddBLParam(BLParam.productsReceived, GetProduct(reward))
        );
	}

	/// <summary>
	/// Returns the fallback when input is null. For a non-nullable value type the comparison is
	/// never true, so input is always returned.
	/// </summary>
	private T IfNull<T>( T input, T valueIfNull ) {
		if( input == null ) {
			return valueIfNull;
		} else {
			return input;
		}
	}
	
	/// <summary>
	/// acquisitionChannel joins network and campaign with a colon. Example: network "Organic" and
	/// campaign null give "Organic:". adjAttrActivityKind is always an empty string.
	/// </summary>
	public void TrackAdAttribution( com.adjust.sdk.AdjustAttribution attribution ) {
		Track( MakeEvent( BLTrackingEvent.adjustAttribution )
			.AddBLParam( BLParam.acquisitionChannel, IfNull(attribution.network, string.Empty) + ":" + IfNull(attribution.campaign, string.Empty) )
			.AddBLParam( BLParam.adjAttrActivityKind, string.Empty )
			.AddBLParam( BLParam.adjAttrAdgroup, IfNull(attribution.adgroup, string.Empty) )
			.AddBLParam( BLParam.adjAttrCampaign, IfNull(attribution.campaign, string.Empty) )
			.AddBLParam( BLParam.adjAttrCreative, IfNull(attribution.creative, string.Empty) )
			.AddBLParam( BLParam.adjAttrNetwork, IfNull(attribution.network, string.Empty) )
			.AddBLParam( BLParam.adjAttrTrackerName, IfNull(attribution.trackerName, string.Empty) )
			.AddBLParam( BLParam.adjAttrTrackerToken, IfNull(attribution.trackerToken, string.Empty) )
		);
	}

	/// <summary>
	/// Lets callers check for an instance without creating one, because the Instance getter would
	/// construct it and may start the SDK.
	/// </summary>
	public static bool HasInstance {
		get {
			return instance != null;
		}
	}

	/// <summary>
	/// The first access runs the constructor, which can start the SDK; later accesses return the
	/// same object.
	/// </summary>
	public static AnalyticsManager Instance {
		get {
			if( instance == null ) {
				instance = new AnalyticsManager();
			}

			return instance;
		}
	}
}
