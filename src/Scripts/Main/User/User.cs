/*
 * Holds the local player's saved profile: inventory, player and champ levels, objective and
 * campaign progress, letter collections, stats, skins, friends, nudge and purchase history, and
 * tutorial and onboarding flags. The JSON constructor and ApplyJSON rebuild each sub-object from a
 * SimpleJSON object and fall back to fresh defaults for each absent key. AsJSONObject writes the
 * matching keys back out, plus a derived Targeting block. Many public members forward directly to
 * the owned Inventory, LevellingStatus or ChampLevels, and UserId, UserName and DisplayName are
 * read live from GameManager's server user rather than stored here.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using Firebase.Auth;
using Firebase.Database;

public class User {

    #region PlayerLevel
    private LevellingStatus playerLevel;
    public LevellingStatus PlayerLevel {
        get {
            return playerLevel;
        }
    }

    #endregion PlayerLevel

    #region ChampLevels
    private ChampLevels champLevels;
    #endregion ChampLevels

    private Inventory inventory;

    private ObjectivesProgressManager objectivesProgressManager;
    public ObjectivesProgressManager ObjectivesProgressManager {
        get {
            return objectivesProgressManager;
        }
    }

    public ClubManager ClubManager { get; private set; }

    private LettersCollectionsProgress lettersCollectionProgress;
    public LettersCollectionsProgress LettersCollectionProgress {
        get {
            return lettersCollectionProgress;
        }
    }

    private UserStats stats;
    public UserStats Stats {
        get {
            return stats;
        }
    }
    private Preferences preferences;
    public Preferences Preferences {
        get {
            return preferences;
        }
    }

    public ChampLevels ChampLevels {
        get {
            return champLevels;
        }
    }

    private ChatManager chatManager;
    public ChatManager ChatManager {
        get {
            return chatManager;
        }
    }

    private string profileURL;
    private string profileCacheKey;
    private bool hasSeenEmoteDialog = false;

    public bool HasSeenEmoteDialog {
        get {
            return hasSeenEmoteDialog;
        }
        set {
            hasSeenEmoteDialog = value;
        }
    }

    private BadgeComponents badgeComponents;
    public BadgeComponents BadgeComponents {
        get {
            return badgeComponents;
        }
    }

    private List<Skin> equippedSkins;
    /// <summary>
    /// Per-champ move counters keyed by champ id. Each one is created with the design
    /// xpWindowDuration, both when loaded and when first needed in
    /// IncrementAndGetNewChampMoveOccurence.
    /// </summary>
    private Dictionary<string, TimedOccurences> champIdToMoveOccurences;
    public List<Champ> recentlyUsedChamps;
    public List<Skin> recentlyBoughtSkins;
    public Champ LastBoughtChamp;
    /// <summary>
    /// Purchase history in the order purchases were recorded. TimeSinceLastIap scans it from the
    /// end, so the last matching entry is taken as the most recent purchase.
    /// </summary>
    public List<IapTransactionEntry> iapTransactionTimestamps;
    private bool hasStarterChamp;
    public string StarterChampId;
    public bool HasSeenFtueFlow;
    /// <summary>
    /// Starts at tutDone, so tracking and advancing do nothing until ResetTutorialUXState moves it
    /// back into the step sequence.
    /// </summary>
    private TutorialUXState tutState = TutorialUXState.tutDone;

    public string UserId {
        get {
            return GameManager.Instance.userData.serverUser.UserId;
        }
    }
    public string UserName {
        get {
            return GameManager.Instance.userData.serverUser.UserName;
        }
    }
    public string DisplayName {
        get {
            return GameManager.Instance.userData.serverUser.DisplayName;
        }
    }

    public string ProfileURL {
        get {
            return profileURL;
        }
        set {
            profileURL = value;
        }
    }
    public string ProfileCacheKey {
        get {
            return profileCacheKey;
        }
        set {
            profileCacheKey = value;
        }
    }

    public List<string> friendList { get; private set; }
    public List<string> fbFriendList { get; private set; }

    /// <summary>
    /// Most recent GUIDs, oldest first. TruncateGuidLog keeps at most 10 entries by dropping from
    /// the front.
    /// </summary>
    public Queue<string> GuidLog { get; private set; }
    public string UserGuid { get; private set; }

    /// <summary>
    /// -1 means no value has been chosen yet. EnsurePlaySomeoneNewValueChosen passes the current
    /// value to PlaySomeoneNewManager.NeedNewValue to decide whether to pick a new one.
    /// </summary>
    public float PlaySomeoneNewValue { get; private set; }

    /// <summary>
    /// Platform names the profile has been loaded on. The current Application.platform is added on
    /// every construction and load, so the set only grows.
    /// </summary>
    public HashSet<string> PlayedPlatforms { get; private set; }
    /// <summary>
    /// Highest app version seen. It is raised to the running bundle version whenever that version
    /// is greater, and is never lowered.
    /// </summary>
    public System.Version MaxAppVersion { get; private set; }

    public bool CanBot { get; private set; }
    public bool HasSinglePlayerReward { get; private set; }
    public int ALeft { get; set; }
    public int BLeft { get; set; }

    public bool HasBeenRatingPrompted { get; private set; }

    public void OnPromptRating() {
        HasBeenRatingPrompted = true;
    }

    public bool HasBeenSurveyPrompted { get; private set; }

    public void OnPromptSurvey() {
        HasBeenSurveyPrompted = true;
    }

    public CampaignProgressManager campaignProgress { get; private set; }

    /// <summary>
    /// Grants the reward only when the design group id resolves to an item group. The group is
    /// added once, the UI shows it coming from the bottom of the screen, and the flag is set. An
    /// unknown id leaves the flag unchanged.
    /// </summary>
    public void GiveSinglePlayerReward() {
        if (GameManager.Instance.itemManager.isItemGroup(GameManager.Instance.designInformation.SinglePlayerRewardGroup)) {
            var group = GameManager.Instance.itemManager.getItemGroupById(GameManager.Instance.designInformation.SinglePlayerRewardGroup);
            AddItemGroup(group, 1);
            UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(group, 1);
            HasSinglePlayerReward = true;
        }
    }

    /// <summary>
    /// Ad-free expiry on the Epoch.Current() clock. Zero means no block, because AreAdsBlocked then
    /// compares 0 against the current time.
    /// </summary>
    public long adBlockExpiration { get; private set; }

    public RNGManager RngManager {
        get;
        private set;
    }

    public TutorialABState tutorialABState { get; set; }

    public bool HasStarterChamp {
        get {
            return hasStarterChamp;
        }
        set {
            hasStarterChamp = value;
        }
    }

    public int GamesFtueNumGamesStarted { get; private set; }

    /// <summary>
    /// Done once the started-game count reaches the number of FTUE game texts. For example, with 3
    /// texts the FTUE is complete after the third started game. OnGamesFtueComplete sets 999 so the
    /// count exceeds any realistic text list.
    /// </summary>
    public bool HasCompletedGamesFtue {
        get {
            return GamesFtueNumGamesStarted >= GameManager.Instance.designInformation.FtueGameText.Count;
        }
    }

    public void OnGamesFtueGameStarted() {
        GamesFtueNumGamesStarted++;
    }

    public void OnGamesFtueComplete() {
        GamesFtueNumGamesStarted = 999;
    }

    public bool HasSeenCampaignFTUE { get; private set; }

    public void OnCampaignFTUEComplete() {
        HasSeenCampaignFTUE = true;
    }

    public TutorialUXState TutState {
        get {
            return tutState;
        }
    }

    public Champ ActiveTutChamp { get; private set; }

    /// <summary>
    /// Jumps tutState straight to tutorialFifithOkayButtonTapped, not to the first enum member.
    /// Later Track and Advance calls then walk the remaining steps up to tutDone for the given
    /// champ.
    /// </summary>
    public void ResetTutorialUXState( Champ champ ) {
        tutState = TutorialUXState.tutorialFifithOkayButtonTapped;
        ActiveTutChamp = champ;
    }

    /// <summary>
    /// Reports the current step's enum name together with ActiveTutChamp. Nothing is sent once
    /// tutDone is reached.
    /// </summary>
    public void TrackTutorialUXState() {
        if ( TutState != TutorialUXState.tutDone ) {
            AnalyticsManager.Instance.TrackTutorialUXStep( this, ActiveTutChamp, TutState.ToString() );
        }
    }

    /// <summary>
    /// Moves to the next enum member by integer increment, so the enum order is the step order. The
    /// guard stops it at tutDone, the last member, and prevents values past the end.
    /// </summary>
    public void AdvanceTutorialUXState() {
        if ( TutState != TutorialUXState.tutDone ) {
            tutState++;
        }
    }

    /// <summary>
    /// Tracks before advancing, so analytics records the step that was just completed rather than
    /// the next one.
    /// </summary>
    public void TrackAndAdvanceTutorialUXState() {
        TrackTutorialUXState();
        AdvanceTutorialUXState();
    }

    public enum TutorialABState {
        SkipTutorial,
        ShowTutorial,
        Unset
    }

    public enum TutorialUXState {
        tutorialFirstOkayButtonTapped,
        tutorialLetterPlaced,
        tutorialFirstWordSubmitted,
        tutorialSecondOkayButtonTapped,
        tutorialThirdOkayButtonTapped,
        tutorialWordVisionUsed,
        tutorialFourthOkayButtonTapped,
        tutorialSecondWordSubmitted,
        tutorialFifithOkayButtonTapped,
        tutorialChampPowerUsed,
        tutorialSixthOkayButtonTapped,
        tutorialThirdWordSubmitted,
        tutorialSeventhOkayButtonTapped,
        tutDone
    }

    /// <summary>
    /// Builds a brand-new profile without saved data. Each sub-object is created empty, and ALeft
    /// and BLeft start from the design start values. Letter collections are refreshed immediately
    /// after creation, as ApplyJSON also does.
    /// </summary>
    public User() {
        inventory = new Inventory(this);
        playerLevel = new LevellingStatus(GameManager.Instance.playerLevelCurveManager);
        champLevels = new ChampLevels();
        objectivesProgressManager = new ObjectivesProgressManager(this);
        campaignProgress = new CampaignProgressManager();
        ClubManager = new ClubManager(this);
        lettersCollectionProgress = new LettersCollectionsProgress(this);
        lettersCollectionProgress.UpdateCollections();
        stats = new UserStats(this);
        equippedSkins = new List<Skin>();
        friendList = new List<string>();
        fbFriendList = new List<string>();
        recentlyUsedChamps = new List<Champ>();
        recentlyBoughtSkins = new List<Skin>();
        chatManager = new ChatManager(this);
        hasStarterChamp = false;
        badgeComponents = new BadgeComponents();
        iapTransactionTimestamps = new List<IapTransactionEntry>();
        adBlockExpiration = 0;
        RngManager = new RNGManager();
        champIdToMoveOccurences = new Dictionary<string, TimedOccurences>();
        profileURL = null;
        GuidLog = new Queue<string>();
        PlaySomeoneNewValue = -1f;
        UserGuid = string.Empty;
        GamesFtueNumGamesStarted = 0;
        HasSeenCampaignFTUE = false;
        PlayedPlatforms = new HashSet<string>();
        PlayedPlatforms.Add( Application.platform.ToString() );
        MaxAppVersion = new System.Version();
        // Version starts at the empty System.Version, so this comparison sets MaxAppVersion to the
        // running bundle version.
        var bundleVersion = new System.Version( CurrentBundleVersion.fullVersion );
        if ( bundleVersion > MaxAppVersion ) {
            MaxAppVersion = new System.Version( CurrentBundleVersion.fullVersion );
        }
        StarterChampId = null;
        LastBoughtChamp = null;
        CanBot = false;
        HasSinglePlayerReward = false;
        tutorialABState = TutorialABState.Unset;
        ALeft = GameManager.Instance.designInformation.StartALeft;
        BLeft = GameManager.Instance.designInformation.StartBLeft;
        HasBeenRatingPrompted = false;
        HasBeenSurveyPrompted = false;
    }

    /// <summary>
    /// These three defaults are set before ApplyJSON. ApplyJSON overwrites CanBot and
    /// HasSinglePlayerReward in every case, but changes tutorialABState only when the key is
    /// present, so Unset remains for profiles without it.
    /// </summary>
    public User( JSONObject obj ) {
        CanBot = false;
        HasSinglePlayerReward = false;
        tutorialABState = TutorialABState.Unset;

        ApplyJSON( obj );

        // Created after ApplyJSON and not touched by it, so calling ApplyJSON again later keeps
        // the same club and chat managers.
        ClubManager = new ClubManager(this);
        chatManager = new ChatManager( this );
    }

    public void DidlevelUp() {
        objectivesProgressManager.UpdateStatus();
    }

    /// <summary>
    /// Replaces the profile state from obj, key by key. When obj is null, or a key is absent, the
    /// matching member gets a fresh default. Order matters here. Stats must exist before the FTUE
    /// fallback reads TurnsPlayed, StarterChampId must be set before LastBoughtChamp falls back to
    /// it, and the GUID log must be filled before the UserGuid key is checked against it.
    /// </summary>
    public void ApplyJSON( JSONObject obj ) {
        if ( obj != null && obj[ "Inventory" ] != null ) {
            inventory = new Inventory( obj[ "Inventory" ].AsObject, this );
        } else {
            inventory = new Inventory( this );
        }

        if ( obj != null && obj["Level"] != null ) {
            playerLevel = new LevellingStatus( GameManager.Instance.playerLevelCurveManager,  obj[ "Level" ].AsObject );
        }else {
            playerLevel = new LevellingStatus( GameManager.Instance.playerLevelCurveManager );
        }

        if ( obj != null && obj[ "ChampLevels" ] != null ) {
            champLevels = new ChampLevels( obj [ "ChampLevels" ].AsObject );
        } else {
            champLevels = new ChampLevels();
        }

        // The old objectives and campaign managers are stopped before they are replaced, so
        // replaced instances no longer react to events alongside the new ones.
        if ( objectivesProgressManager != null ) {
            objectivesProgressManager.StopListeners();
        }
        if( obj != null && obj[ "ObjectiveProgress" ] != null ) {
            objectivesProgressManager = new ObjectivesProgressManager( this, obj[ "ObjectiveProgress" ].AsObject );
        }else {
            objectivesProgressManager = new ObjectivesProgressManager( this );
        }

        if ( campaignProgress != null ) {
            campaignProgress.StopListeners();
        }
        if ( obj != null && obj[ "CampaignProgress" ] != null ) {
            campaignProgress = new CampaignProgressManager( obj[ "CampaignProgress" ].AsObject );
        } else {
            campaignProgress = new CampaignProgressManager();
        }

        if( obj != null && obj[ "LettersCollectionProgress" ] != null ) {
            lettersCollectionProgress = new LettersCollectionsProgress( this, obj[ "LettersCollectionProgress" ].AsObject );
        } else {
            lettersCollectionProgress = new LettersCollectionsProgress( this );
        }
        lettersCollectionProgress.UpdateCollections();

        if ( obj != null && obj[ "Stats" ] != null ) {
            stats = new UserStats( this, obj[ "Stats" ].AsObject );
        } else {
            stats = new UserStats( this );
        }

        if ( obj != null && obj[ "Preferences" ] != null ) {
            preferences = new Preferences( obj[ "Preferences" ].AsObject );
        } else {
            preferences = new Preferences();
        }

        if ( obj != null && obj[ "EquippedSkins" ] != null ) {
            equippedSkins = Serialization.ConvertFromJsonArray<Skin>( obj[ "EquippedSkins" ].AsArray,
                skinId => SkinManager.Instance.SkinForId( skinId )
            );
        } else {
            equippedSkins = new List<Skin>();
        }

        if ( obj != null && obj[ "Friends" ] != null ) {
            friendList = Serialization.ConvertFromJsonArray( obj[ "Friends" ].AsArray );
        } else {
            friendList = new List<string>();
        }

        if ( obj != null && obj[ "FBFriends" ] != null ) {
            fbFriendList = Serialization.ConvertFromJsonArray( obj[ "FBFriends" ].AsArray );
        } else {
            fbFriendList = new List<string>();
        }

        if( obj != null && obj[ "UsedChamps" ] != null ) {
            recentlyUsedChamps = Serialization.ConvertFromJsonArray<Champ>( obj[ "UsedChamps" ].AsArray,
                champId => ChampManager.Instance.ChampForId( champId )
            );
        }else {
            recentlyUsedChamps = new List<Champ>();
        }

        if( obj != null && obj[ "BoughtSkins" ] != null ) {
            recentlyBoughtSkins = Serialization.ConvertFromJsonArray<Skin>( obj[ "BoughtSkins" ].AsArray,
                skinId => SkinManager.Instance.SkinForId( skinId )
            );
        }else {
            recentlyBoughtSkins = new List<Skin>();
        }

        // The three plain fields are copied with SimpleJSON's implicit conversions, so an absent
        // key gives the converted default rather than skipping the assignment.
        if ( obj != null ) {
            hasStarterChamp = obj[ "HasStarterChamp" ];
            StarterChampId = obj[ "StarterChampId" ];
            hasSeenEmoteDialog = obj[ "HasSeenEmoteDialog" ];

            // The branch uses the node's boolean value. When no stored count is truthy but the
            // player has already played turns, the games FTUE is marked complete, so an existing
            // player skips it.
            if( obj[ "GamesFtueNumGamesStarted" ] ) {
                GamesFtueNumGamesStarted = ( int ) obj[ "GamesFtueNumGamesStarted" ];
            } else if( stats.TurnsPlayed > 0 ) {
                OnGamesFtueComplete();
            }

            // A stored value that reads as false falls through to the next check. A player who has
            // completed the games FTUE is therefore marked as having seen the campaign FTUE even
            // if false was stored.
            if( obj[ "HasSeenCampaignFTUE" ] ) {
                HasSeenCampaignFTUE = obj[ "HasSeenCampaignFTUE" ];
            } else if( HasCompletedGamesFtue ) {
                HasSeenCampaignFTUE = true;
            }
        }else {
            hasStarterChamp = false;
            StarterChampId = null;
            hasSeenEmoteDialog = false;
            GamesFtueNumGamesStarted = 0;
            HasSeenCampaignFTUE = false;
        }

        // Pending nudges are never loaded, so a reload clears them. Saved nudge times are read as
        // doubles and truncated to long, matching the string form AsJSONObject writes.
        recentyNudged = new HashSet<String>();
        lastNudgeTime = new Dictionary<string, long>();
        if ( obj != null && obj[ "LastNudgeTime" ] != null ) {
            var nudgeObject = obj[ "LastNudgeTime" ].AsObject;
            foreach ( var entry in nudgeObject ) {
                lastNudgeTime.Add( entry.Key, (long)entry.Value.AsDouble);
            }
        }

        if ( obj != null && obj[ "Badge" ] != null ) {
            badgeComponents = new BadgeComponents( obj[ "Badge" ].AsObject );
            // Only a badge loaded from saved data is reset for the new app launch. A freshly built
            // badge is used as it is.
            badgeComponents.ResetFromAppLaunch();
        }else {
            badgeComponents = new BadgeComponents();
        }
        iapTransactionTimestamps = new List<IapTransactionEntry>();
        if( obj != null && obj[ "IapTransactions" ] != null ) {
            var iapTransactionArray = obj[ "IapTransactions" ].AsArray;
            foreach( JSONNode node in iapTransactionArray ) {
                iapTransactionTimestamps.Add( new IapTransactionEntry( node.AsObject ) );
            }
        }

        if( obj != null && obj[ "AdBlockExpiration" ] != null ) {
            adBlockExpiration = (long)obj[ "AdBlockExpiration" ].AsDouble;
        } else {
            adBlockExpiration = 0;
        }

        if( obj != null && obj[ "RNG" ] != null ) {
            RngManager = new RNGManager( obj[ "RNG" ].AsObject );
        }else{
            RngManager = new RNGManager();
        }
        champIdToMoveOccurences = new Dictionary<string, TimedOccurences>();
        if( obj != null && obj[ "champMoveOccurences" ] != null ) {
            var occurenceJson = obj [ "champMoveOccurences" ].AsObject;
            foreach( var kvp in occurenceJson ) {
                champIdToMoveOccurences.Add( kvp.Key, new TimedOccurences( kvp.Value.AsObject, GameManager.Instance.designInformation.xpWindowDuration ) );
            }
        }

        // ProfileCacheKey is read only together with ProfileURL. When ProfileURL is absent, the
        // cache key keeps whatever value it already had.
        if ( obj != null && obj[ "ProfileURL" ] != null ) {
            profileURL = obj[ "ProfileURL" ];
            profileCacheKey = obj[ "ProfileCacheKey" ];
        } else {
            profileURL = null;
        }

        // After this loop UserGuid is the last GUID in the saved log, or empty when there is no
        // log.
        GuidLog = new Queue<string>();
        UserGuid = string.Empty;
        if( obj != null && obj[ "GuidLog" ] != null ) {
            var arrayJson = obj[ "GuidLog" ].AsArray;
            foreach( JSONNode node in arrayJson ) {
                UserGuid = node;
                GuidLog.Enqueue( UserGuid );
            }
        }

        // The separately saved UserGuid is made current and appended only when the log does not
        // already contain it. If it is already logged, UserGuid stays at the log's last entry.
        if ( obj != null && obj[ "UserGuid" ] != null ) {
            string loadedGuid = obj[ "UserGuid" ];
            if( !GuidLog.Contains( loadedGuid ) ) {
                UserGuid = loadedGuid;
                GuidLog.Enqueue( UserGuid );
            }
        }

        if ( obj != null && obj[ "CanBot" ] != null ) {
            CanBot = obj[ "CanBot" ];
        } else {
            CanBot = false;
        }

        // Three cases. A null obj gives the design start value, a present key gives the stored
        // number, and a missing key gives 0. AsJSONObject omits ALeft when it is 0, so a saved 0
        // reloads as 0 rather than the start value.
        if ( obj == null ) {
            ALeft = GameManager.Instance.designInformation.StartALeft;
        } else if( obj [ "ALeft" ] != null ) {
            ALeft = obj [ "ALeft" ];
        } else {
            ALeft = 0;
        }

        if ( obj == null ) {
            BLeft = GameManager.Instance.designInformation.StartBLeft;
        } else if ( obj [ "BLeft" ] != null ) {
            BLeft = obj [ "BLeft" ];
        } else {
            BLeft = 0;
        }

        if ( obj != null && obj[ "HasSinglePlayerReward" ] != null ) {
            HasSinglePlayerReward = obj[ "HasSinglePlayerReward" ];
        } else {
            HasSinglePlayerReward = false;
        }

        if ( obj != null && obj[ "PlaySomeoneNewValue" ] != null ) {
            PlaySomeoneNewValue = obj[ "PlaySomeoneNewValue" ];
        } else {
            PlaySomeoneNewValue = -1f;
        }

        if ( obj != null && obj[ "MaxAppVersion" ] != null ) {
            MaxAppVersion = new System.Version( obj[ "MaxAppVersion" ] );
        } else {
            MaxAppVersion = new System.Version();
        }
        // Raises the loaded version to the running bundle version when the bundle is newer. For
        // example, a stored 1.2.0 with a running 1.3.0 becomes 1.3.0, while a stored 1.4.0 stays.
        var bundleVersion = new System.Version( CurrentBundleVersion.fullVersion );
        if ( bundleVersion > MaxAppVersion ) {
            MaxAppVersion = new System.Version( CurrentBundleVersion.fullVersion );
        }

        PlayedPlatforms = new HashSet<string>();
        if ( obj != null && obj[ "PlayedPlatforms" ] != null ) {
            var arrayJson = obj[ "PlayedPlatforms" ].AsArray;
            foreach( JSONNode node in arrayJson ) {
                PlayedPlatforms.Add( node );
            }
        }
        PlayedPlatforms.Add( Application.platform.ToString() );

        // An explicit saved champ takes priority, then the starter champ. The starter fallback
        // uses the StarterChampId assigned earlier in this method.
        if ( obj != null && obj[ "LastBoughtChamp" ] != null ) {
            LastBoughtChamp = ChampManager.Instance.ChampForId( obj[ "LastBoughtChamp" ] );
        } else if ( StarterChampId != null ) {
            LastBoughtChamp = ChampManager.Instance.ChampForId( StarterChampId );
        } else {
            LastBoughtChamp = null;
        }

        // Applied only when present, so a reload without the key keeps the current tutorialABState
        // instead of resetting it.
        if ( obj != null && obj[ "TutorialABState" ] != null ) {
            tutorialABState = ( (string)obj[ "TutorialABState" ] ).ToEnum<TutorialABState>();
        }

        if ( obj != null && obj[ "HasBeenRatingPrompted" ] != null ) {
            HasBeenRatingPrompted = obj[ "HasBeenRatingPrompted" ];
        }

        if ( obj != null && obj[ "HasBeenSurveyPrompted" ] != null ) {
            HasBeenSurveyPrompted = obj[ "HasBeenSurveyPrompted" ];
        }

        // Runs last so that GUIDs added from both the log and the UserGuid key are capped
        // together.
        TruncateGuidLog();
    }

    void TruncateGuidLog() {
        while( GuidLog.Count > 10 ) {
            GuidLog.Dequeue();
        }
    }

    /// <summary>
    /// Flat key map used for targeting. Default skins are skipped, and other skins count only when
    /// owned. Every champ gets a level key and owned champs get an ownership key. For example, an
    /// owned champ with id X at level 4 yields C_Own_X = 1 and C_Level_X = 4.
    /// </summary>
    public JSONObject TargetingJSONObject {
        get {
            var targetJson = new JSONObject();
            foreach( var skin in SkinManager.Instance.AllSkins() ){
                if ( skin.Champ.DefaultSkin == skin ) {
                    continue;
                }
                if( GetOwnedStatus( skin ) != OwnedStatus.Owned ) {
                    continue;
                }
                targetJson[ "C_Own_"+skin.SkinId ] = 1;
            }

            foreach ( var champ in ChampManager.Instance.AllChamps() ) {
                if ( GetOwnedStatus( champ ) == OwnedStatus.Owned ) {
                    targetJson[ "C_Own_"+champ.ChampId ] = 1;
                }
                targetJson[ "C_Level_"+champ.ChampId ] = ChampLevels.GetChampLevel( champ ).CurrentLevel;
            }
            targetJson[ "C_MaxChampLevel" ] = ChampLevels.MaxChampLevel();

            if ( !string.IsNullOrEmpty( StarterChampId ) ) {
                targetJson[ "C_StarterChamp_"+StarterChampId ] = 1;
                targetJson[ "C_HasStarterChamp" ] = 1;
            }

            targetJson[ "C_Amount_" + Item.SoftCurrency ] = Inventory.QuantityForItemId( Item.SoftCurrency );
            targetJson[ "C_Amount_" + Item.HardCurrency ] = Inventory.QuantityForItemId( Item.HardCurrency );
            targetJson[ "C_Last_AppVersion" ] = CurrentBundleVersion.fullVersion;
            targetJson[ "C_Max_AppVersion" ] = MaxAppVersion.ToString();
            foreach( var platform in PlayedPlatforms ) {
                targetJson[ "C_Played_"+platform ] = 1;
            }

            //    legacy keys, still here so we don't error out in Firebase
            targetJson[ "C_Get2ndChampActive" ] = 0;
            targetJson[ "C_Get2ndChampFinished" ] = 1;
            targetJson[ "C_Get2ndChampEligible" ] = 0;
            return targetJson;
        }
    }

    /// <summary>
    /// Reading this has a side effect. When StarterChampId is null and an owned tutorial champ
    /// exists, its id is stored into StarterChampId before being written. CanBot, ALeft, BLeft,
    /// HasSinglePlayerReward and LastBoughtChamp are written only when set or positive, and
    /// ApplyJSON's defaults cover the omitted cases.
    /// </summary>
    public JSONObject AsJSONObject {
        get {
            JSONObject outObject = new JSONObject( );

            outObject[ "Inventory" ] = inventory.AsJSONObject;
            outObject[ "Level" ] = playerLevel.AsJSONObject;
            outObject[ "ChampLevels" ] = champLevels.AsJSONObject;
            outObject[ "ObjectiveProgress" ] = objectivesProgressManager.AsJSONObject;
            outObject[ "CampaignProgress" ] = campaignProgress.AsJSONObject;
            outObject[ "LettersCollectionProgress" ] = lettersCollectionProgress.AsJSONObject;
            outObject[ "Stats" ] = stats.AsJSONObject;
            outObject[ "EquippedSkins" ] = Serialization.ConvertToJsonArray( equippedSkins, skin => skin.SkinId );
            outObject[ "UsedChamps" ] = Serialization.ConvertToJsonArray( recentlyUsedChamps, champ => champ.ChampId );
            outObject[ "BoughtSkins" ] = Serialization.ConvertToJsonArray( recentlyBoughtSkins, skin => skin.SkinId );
            outObject[ "Preferences" ] = preferences.AsJSONObject;
            outObject[ "Friends" ] = Serialization.ConvertToJsonArray( friendList );
            outObject[ "FBFriends" ] = Serialization.ConvertToJsonArray( fbFriendList );
            outObject[ "HasStarterChamp" ] = hasStarterChamp;
            if ( StarterChampId == null && null != GetAnyOwnedStarterChamp() ) {
                StarterChampId = GetAnyOwnedStarterChamp().ChampId;
            }
            outObject[ "StarterChampId" ] = StarterChampId;
            outObject[ "HasSeenEmoteDialog" ] = hasSeenEmoteDialog;
            outObject[ "GamesFtueNumGamesStarted" ] = GamesFtueNumGamesStarted;
            outObject[ "HasSeenCampaignFTUE" ] = HasSeenCampaignFTUE;
            // Sent nudges are written as string numbers. Pending nudges are written with the
            // literal string instead of a time, and they replace any same-key entry written by the
            // first loop.
            JSONObject nudgeObject = new JSONObject( );
            foreach( var entry in lastNudgeTime ) {
                nudgeObject[ entry.Key ] = entry.Value.ToString( );
            }
            foreach( string userId in recentyNudged ) {
                nudgeObject[ userId ] = "ServerValue.Timestamp";
            }
            outObject[ "LastNudgeTime" ] = nudgeObject;
            outObject[ "Badge" ] = badgeComponents.AsJSONObject;

            var iapTransactionArray = new JSONArray();
            foreach( var entry in iapTransactionTimestamps ) {
                iapTransactionArray.Add( entry.AsJSONObject );
            }
            outObject[ "IapTransactions" ] = iapTransactionArray;

            // Longs are written as strings and read back through AsDouble when the profile is
            // loaded.
            outObject[ "AdBlockExpiration" ] = adBlockExpiration.ToString();
            outObject[ "RNG" ] = RngManager.AsJsonObject;
            outObject[ "champMoveOccurences" ] = Serialization.ConvertToJsonObject( champIdToMoveOccurences, node => node.Value.AsJSONObject );
            outObject[ "ProfileURL" ] = profileURL;
            outObject[ "ProfileCacheKey" ] = profileCacheKey;
            outObject[ "GuidLog" ] = Serialization.ConvertToJsonArray( new List<string>( GuidLog ) );
            outObject[ "UserGuid" ] = UserGuid;
            outObject[ "PlaySomeoneNewValue" ] = PlaySomeoneNewValue;
            if ( CanBot ) {
                outObject[ "CanBot" ] = true;
            }
            if ( ALeft > 0 ) {
                outObject[ "ALeft" ] = ALeft;
            }
            if ( BLeft > 0 ) {
                outObject[ "BLeft" ] = BLeft;
            }
            if ( HasSinglePlayerReward ) {
                outObject[ "HasSinglePlayerReward" ] = true;
            }
            outObject[ "PlayedPlatforms" ] = Serialization.ConvertSetToJsonArray( PlayedPlatforms );
            outObject[ "MaxAppVersion" ] = MaxAppVersion.ToString();

            outObject[ "Targeting" ] = TargetingJSONObject;
            if( LastBoughtChamp != null ) {
                outObject[ "LastBoughtChamp" ] = LastBoughtChamp.ChampId;
            }

            outObject[ "HasBeenRatingPrompted" ] = HasBeenRatingPrompted;
            outObject[ "HasBeenSurveyPrompted" ] = HasBeenSurveyPrompted;

            return outObject;
        }
    }
    public JSONObject UserSummaryJSONObject {
        get {
            var jsonObj = new JSONObject();
            jsonObj.Add( "userId", UserId );
            jsonObj.Add( "userName", UserName );
            jsonObj.Add( "displayName", DisplayName );
            // Sums the integer level with the result of GetPercentageXpToNextLevel, so progress is
            // carried in the value's fractional part. For example, level 12 with a return of 0.25
            // is sent as 12.25.
            jsonObj.Add( "level", GetCurrentLevel + PlayerLevel.GetPercentageXpToNextLevel() );
            jsonObj.Add( "equippedSkins", EquippedSkinsJSONObject );
            jsonObj.Add( "champLevels", champLevels.SummaryJSONObject );
            // The Facebook id is included only when the current Firebase user has a linked
            // Facebook provider.
            if ( HasCredentialsOfType( LoginType.Facebook ) ) {
                jsonObj.Add( "FBID", GetCredentialsOfType( LoginType.Facebook ).loginKey );
            }
            jsonObj[ "ProfileURL" ] = profileURL;
            jsonObj[ "ProfileCacheKey" ] = profileCacheKey;

            return jsonObj;
        }
    }

    /// <summary>
    /// Creates a new GUID, makes it current and logs it. The log is trimmed so it never holds more
    /// than 10 entries.
    /// </summary>
    public void PickNewUserGuid() {
        UserGuid = Guid.NewGuid().ToString();
        GuidLog.Enqueue( UserGuid );
        TruncateGuidLog();
    }

    /// <summary>
    /// Ownership in the inventory takes precedence. A champ that is both owned and in the free
    /// rotation reports Owned, and one that is neither reports UnOwned.
    /// </summary>
    public OwnedStatus GetOwnedStatus( Champ champ ) {
        if ( inventory.HasQuantityOfItemId( champ.ChampId, 1 ) ) {
            return OwnedStatus.Owned;
        }
        if ( ChampRotationManager.Instance.GetFreeChamps().Contains( champ ) ) {
            return OwnedStatus.FreeRotation;
        }
        return OwnedStatus.UnOwned;
    }

    /// <summary>
    /// A default skin follows its champ's status and can be FreeRotation. Other skins are only
    /// Owned or UnOwned, based on the inventory.
    /// </summary>
    public OwnedStatus GetOwnedStatus( Skin skin ) {
        if ( skin == skin.Champ.DefaultSkin ) {
            return GetOwnedStatus( skin.Champ );
        }
        if ( inventory.HasQuantityOfItemId( skin.SkinId, 1 ) ) {
            return OwnedStatus.Owned;
        }
        return OwnedStatus.UnOwned;
    }

    /// <summary>
    /// Returns the first champ in ChampManager order that is owned and listed in the design
    /// TutorialChamps, or null when there is none. AsJSONObject uses it to fill a missing
    /// StarterChampId.
    /// </summary>
    public Champ GetAnyOwnedStarterChamp() {
        foreach ( var champ in ChampManager.Instance.AllChamps() ) {
            if ( GetOwnedStatus( champ ) == OwnedStatus.Owned && GameManager.Instance.designInformation.TutorialChamps.Contains( champ.ChampId ) ) {
                return champ;
            }
        }
        return null;
    }

    public Champ GetAnyOwnedChamp() {
        foreach ( var champ in ChampManager.Instance.AllChamps() ) {
            if ( GetOwnedStatus( champ ) == OwnedStatus.Owned ) {
                return champ;
            }
        }
        return null;
    }

    public void TrySpendItemGroup( ItemGroup ig, int quantity, Action onSuccess, Action onFailure, string thingBeingBoughtTrackingId, string trackingOrigin ) {
        inventory.TrySpendItemGroup( ig, quantity, onSuccess, onFailure, thingBeingBoughtTrackingId, trackingOrigin );
    }
    public void TrySpendItemGroup( ItemGroup ig, int quantity, Action<bool> didSpendCallback, string thingBeingBoughtTrackingId, string trackingOrigin ) {
        inventory.TrySpendItemGroup( ig, quantity, didSpendCallback, thingBeingBoughtTrackingId, trackingOrigin );
    }
    public bool HasItemGroup( ItemGroup ig, int quantity ) {
        return inventory.HasItemGroup( ig, quantity );
    }
    public void SpendItemGroup( ItemGroup ig, int quantity, Action<bool> didSpendCallback ) {
        inventory.SpendItemGroup( ig, quantity, didSpendCallback );
    }

    public void AddQuantityForItem( AddItemContext context, Item item, int quantity ) {
        inventory.AddQuantityForItem( context, item, quantity );
    }
    public void AddItemGroup( AddItemContext context, ItemGroup ig, int quantity ) {
        inventory.AddItemGroup( context, ig, quantity );
    }

    public void AddQuantityForItem( Item item, int quantity ) {
        inventory.AddQuantityForItem( item, quantity );
    }
    public void AddItemGroup( ItemGroup ig, int quantity ) {
        inventory.AddItemGroup( ig, quantity );
    }

    public void BuyItemGroupWithItemGroup( ItemGroup items, int itemsQuantities, ItemGroup prices, int pricesQuantities, Action<bool> didSpendCallback, string thingBeingBoughtTrackingId, string trackingOrigin ) {
        inventory.BuyItemGroupWithItemGroup( items, itemsQuantities, prices, pricesQuantities, didSpendCallback, thingBeingBoughtTrackingId, trackingOrigin );
    }

    public int QuantityForItemId( string itemId ) {
        return inventory.QuantityForItemId( itemId );
    }
    public int QuantityForItem( Item item ) {
        return inventory.QuantityForItem( item );
    }

    /// <summary>
    /// The objective event is registered before the XP is applied, so objectives see the gain
    /// before any level-up that the same XP may cause.
    /// </summary>
    public void AddXp( int xpToAdd ) {
        ObjectiveEvents.RegisterAddXpEvent( xpToAdd );
        playerLevel.AddXp( xpToAdd );
    }

    public void AddChampXp( Champ champ, int xpToAdd ) {
        ObjectiveEvents.RegisterAddChampXpEvent( champ, xpToAdd );
        champLevels.AddXp( champ, xpToAdd );
    }

    /// <summary>
    /// The reward is granted before the prize is marked completed.
    /// </summary>
    public void AddCompletedPrize( LettersCollectionPrize prize ) {
        AddItemGroup( prize.Reward, 1 );
        lettersCollectionProgress.MarkPrizeCompleted( prize );
    }

    /// <summary>
    /// Returns the active collection items the player has none of. An item with quantity 0 counts
    /// as still obtainable.
    /// </summary>
    public List<LettersCollectionItem> GetPossibleLettersCollectionItem() {
        var possibleItems = new List<LettersCollectionItem>();
        List<LettersCollectionItem> lettersCollectionItems = lettersCollectionProgress.GetActiveLettersCollectionItems();
        foreach ( var item in lettersCollectionItems ) {
            if ( QuantityForItem(item.Item) == 0 ) {
                possibleItems.Add(item);
            }
        }

        return possibleItems;
    }

    /// <summary>
    /// Returns true at most once per daily expiration. A true result records the current expiration
    /// as shown, so later calls for the same day return false.
    /// </summary>
    public bool ShopMissionsPopup() {
        if ( objectivesProgressManager == null || ! objectivesProgressManager.ShouldShowMissions ) {
            return false;
        }
        if ( objectivesProgressManager.LastWelcomeShownTime == objectivesProgressManager.GetCurrentDailyExpiration() ) {
            return false;
        }

        objectivesProgressManager.LastWelcomeShownTime = objectivesProgressManager.GetCurrentDailyExpiration();
        return true;
    }

    /// <summary>
    /// Keeps at most one equipped skin per champ. An existing entry for the same champ is replaced
    /// in place without analytics, and only a first-time equip for a champ is tracked. Both paths
    /// notify userData to update skins.
    /// </summary>
    public void EquipSkin( Skin skin ) {
        for( int i=0; i<equippedSkins.Count; ++i ) {
            if ( equippedSkins[ i ].Champ == skin.Champ ) {
                equippedSkins[ i ] = skin;
                GameManager.Instance.userData.UpdateSkins();
                return;
            }
        }
        equippedSkins.Add( skin );
        AnalyticsManager.Instance.TrackEquipOutfit( this, skin );
        GameManager.Instance.userData.UpdateSkins();
    }

    /// <summary>
    /// Champs with no equipped entry use their DefaultSkin, so this never returns null for a champ
    /// that has a default skin.
    /// </summary>
    public Skin GetEquippedSkin( Champ champ ) {
        foreach( var skin in equippedSkins ) {
            if ( skin.Champ == champ ) {
                return skin;
            }
        }
        return champ.DefaultSkin;
    }

    public int XpEarnedSinceLastLevelUp {
        get {
            return playerLevel.XpEarnedSinceLastLevelUp;
        }
    }

    public int XpRemainingUntilNextLevelUp {
        get {
            return playerLevel.XpRemainingUntilNextLevelUp;
        }
    }

    public int XpRequirementForNextLevel {
        get {
            return playerLevel.XpRequirementForNextLevel;
        }
    }

    public int GetCurrentLevel {
        get {
            return playerLevel.CurrentLevel;
        }
    }

    public Action<int> DidLevelUpCallback {
        set {
            playerLevel.DidLevelUpCallback = value;
        }
    }

    public Action<Champ, int> DidLevelUpChampCallback {
        set {
            champLevels.DidLevelUpCallback = value;
        }
    }

    public void PlayerDidLevelUp( int newLevel ) {
        playerLevel.DidLevelUp( newLevel );
    }

    public void ChampDidLevelUp( Champ champ, int newLevel ) {
        champLevels.ChampDidLevelUp( champ, newLevel );
    }

    public bool IsMaxLevel {
        get {
            return playerLevel.IsMaxLevel;
        }
    }

    public string InventoryDebug {
        get {
            return inventory.DebugString();
        }
    }

    public Inventory Inventory {
        get {
            return inventory;
        }
    }

    /// <summary>
    /// Map from champ id to equipped skin id. Champs without an equipped entry are left out, not
    /// given their default skin.
    /// </summary>
    public JSONObject EquippedSkinsJSONObject {
        get {
            var outObject = new JSONObject();
            for( var i=0; i<equippedSkins.Count; ++i ) {
                outObject.Add( equippedSkins[ i ].ChampId, equippedSkins[ i ].SkinId );
            }
            return outObject;
        }
    }

    #region Friends

    /// <summary>
    /// Info-change callbacks are registered only when the friend is first added. User-change and
    /// online-status callbacks are registered on every call, including for an existing friend.
    /// </summary>
    public void AddFriend( string _friendId ) {
        if ( !friendList.Contains( _friendId ) ) {
            friendList.Add( _friendId );
            GameManager.Instance.userData.RegisterForFriendInfoChangesCallbacks( _friendId );
        }

        GameManager.Instance.userData.RegisterForUserChangesCallbacks( _friendId );
        GameManager.Instance.userData.RegisterForOnlineStatusCallbacks( _friendId );
    }

    /// <summary>
    /// A Facebook friend is also added to the general friend list through AddFriend.
    /// </summary>
    public void AddFbFriend( string _fbFriendId ) {
        if ( !fbFriendList.Contains( _fbFriendId ) ) {
            fbFriendList.Add( _fbFriendId );
        }
        AddFriend( _fbFriendId );
    }

    public bool IsFbFriend( string _friendId ) {
        return fbFriendList.Contains( _friendId );
    }

    /// <summary>
    /// Facebook friends are never removed here. Other ids are removed from the general list only,
    /// and an unknown id does nothing.
    /// </summary>
    public void RemoveFriend( string _friendId ) {
        if( fbFriendList.Contains( _friendId ) ) {
            return;
        }
        if ( friendList.Contains( _friendId ) ) {
            friendList.Remove( _friendId );
        }
    }

    public void AddFriends( List<string> userIds ) {
        foreach ( var userId in userIds ) {
            AddFriend( userId );
        }
    }

    public void AddFbFriends( List<string> userIds ) {
        foreach ( var userId in userIds ) {
            AddFbFriend( userId );
        }
    }

    /// <summary>
    /// Matches by case-sensitive substring of the stored user ids, not display names. An empty
    /// friendName matches every friend.
    /// </summary>
    public List<string> GetFriendsFromName( string friendName ) {
        var friendsWithName = new List<string>();

        foreach ( var userId in friendList ) {
            if ( userId.Contains( friendName ) ) {
                friendsWithName.Add( userId );
            }
        }

        return friendsWithName;
    }

    #endregion Friends

    /// <summary>
    /// Each champ gets exactly one of the Owned_, FreeRotation_ or Unowned_ keys, plus Available_
    /// when owned or in rotation. All of the champ's skins get the champ's prefix, regardless of
    /// whether each skin is owned.
    /// </summary>
    public JSONObject GetUserData() {
        var jsonObj = new JSONObject();
        jsonObj[ "Level" ] = PlayerLevel.CurrentLevel;
        jsonObj[ "ChampLevel" ] = champLevels.MaxChampLevel();
        foreach ( var champ in ChampManager.Instance.AllChamps() ) {
            var ownedStatus = GetOwnedStatus( champ );
            var prefix = "Unowned_";
            if ( ownedStatus == OwnedStatus.Owned ) {
                prefix = "Owned_";
            }
            if ( ownedStatus == OwnedStatus.FreeRotation ) {
                prefix = "FreeRotation_";
            }
            jsonObj[ prefix + champ.ChampId ] = 1;
            if ( ownedStatus == OwnedStatus.Owned || ownedStatus == OwnedStatus.FreeRotation ) {
                jsonObj[ "Available_" + champ.ChampId ] = 1;
            }
            foreach ( var skin in champ.SkinsList ) {
                jsonObj[ prefix + skin.SkinId ] = 1;
            }
        }
        return jsonObj;
    }

    #region IAP
    /// <summary>
    /// A purchase record. The offer constructor stamps it with the current Epoch time. The
    /// timestamp is saved as a string and read back through AsDouble.
    /// </summary>
    public struct IapTransactionEntry {
        public IapTransactionEntry( string offer ) : this() {
            iapOfferId = offer;
            timestamp = Epoch.Current();
        }
        public IapTransactionEntry( JSONObject obj ) : this() {
            iapOfferId = obj[ "offerId" ];
            timestamp = (long)obj[ "timestamp" ].AsDouble;
        }

        public string iapOfferId { get; private set; }
        public long timestamp { get; private set; }
        public JSONObject AsJSONObject {
            get {
                var serythingBagel = new JSONObject();
                serythingBagel[ "offerId" ] = iapOfferId;
                serythingBagel[ "timestamp" ] = timestamp.ToString();
                return serythingBagel;
            }
        }
    }
    #endregion IAP

    /// <summary>
    /// Moves the champ to the front without duplicating it, so index 0 is always the most recently
    /// selected champ.
    /// </summary>
    public void MarkChampRecentlySelected( Champ a ) {
        recentlyUsedChamps.Remove( a );
        recentlyUsedChamps.Insert( 0, a );
    }

    public void MarkSkinRecentlyBought( Skin a ) {
        recentlyBoughtSkins.Remove( a );
        recentlyBoughtSkins.Insert( 0, a );
    }

    /// <summary>
    /// Sort comparer. Listed champs come before unlisted ones, and between listed champs the lower
    /// index, meaning more recent, comes first. For example, with the list [C, A], comparing A with
    /// C gives 1, so C sorts first. Two unlisted champs compare equal.
    /// </summary>
    public int CompareRecentlySelectedIndex( Champ a, Champ b ) {
        if( recentlyUsedChamps.Contains( a ) ) {
            if( recentlyUsedChamps.Contains( b ) ) {
                return recentlyUsedChamps.IndexOf( a ).CompareTo( recentlyUsedChamps.IndexOf( b ) );
            }else {
                return -1;
            }
        } else {
            if( recentlyUsedChamps.Contains( b ) ) {
                return 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Same ordering as CompareRecentlySelectedIndex, applied to recently bought skins.
    /// </summary>
    public int CompareRecentBoughtIndex( Skin a, Skin b ) {
        if( recentlyBoughtSkins.Contains( a ) ) {
            if( recentlyBoughtSkins.Contains( b ) ) {
                return recentlyBoughtSkins.IndexOf( a ).CompareTo( recentlyBoughtSkins.IndexOf( b ) );
            }else {
                return -1;
            }
        } else {
            if( recentlyBoughtSkins.Contains( b ) ) {
                return 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Both the game's idle time and the player's idle time across all games must reach
    /// NudgeWaitDuration. After that, a nudge is allowed if the cooldown has passed or the last
    /// nudge was before the player's last move. For example, with a wait of 100 and a cooldown of
    /// 500, idle times of 200 and 300, and a last nudge 400 seconds ago, this returns true because
    /// 400 &gt; 300.
    /// </summary>
    public bool CanNudge( string remoteUser, int secondsSinceLastMoveForGame ) {
        var userSecondsSinceLastMove = GetSecondsSinceLastMove( remoteUser );
        var secondsSinceLastNudge = GetSecondsSinceLastNudge( remoteUser );

        if( secondsSinceLastMoveForGame < GameManager.Instance.designInformation.NudgeWaitDuration) {
            return false;
        }

        if( userSecondsSinceLastMove < GameManager.Instance.designInformation.NudgeWaitDuration ) {
            return false;
        }

        if( secondsSinceLastNudge > GameManager.Instance.designInformation.NudgeCooldownDuration || secondsSinceLastNudge > userSecondsSinceLastMove ) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes the latest last-move timestamp over all current games against this user. The
    /// timestamps are divided by 1000 and subtracted from Epoch.Current(), so they are treated as
    /// milliseconds against a seconds clock. With no such game, the timestamp stays 0 and the
    /// result is the full Epoch.Current() value.
    /// </summary>
    public int GetSecondsSinceLastMove( string userId ) {
        var lastMoveTimestamp = 0L;
        foreach ( var gameData in GameManager.Instance.userData.currentGames ) {
            if ( gameData.Value.gameSummary.RemotePlayer.UserId == userId ) {
                var gameLastMoveTimestamp = gameData.Value.gameSummary.RemotePlayer.LastMoveTimestamp;
                if( lastMoveTimestamp < gameLastMoveTimestamp ) {
                    lastMoveTimestamp = gameLastMoveTimestamp;
                }
            }
        }

        return Epoch.Current() - (int)( lastMoveTimestamp / 1000 );
    }

    /// <summary>
    /// Server times of completed nudges, in the same millisecond units that
    /// GetSecondsSinceLastNudge divides by 1000.
    /// </summary>
    private Dictionary<string, long> lastNudgeTime = new Dictionary<string, long>();
    /// <summary>
    /// Users nudged locally whose server call has not yet returned a timestamp.
    /// </summary>
    private HashSet<string> recentyNudged = new HashSet<string>();

    /// <summary>
    /// A pending nudge counts as 0 seconds ago, and a user never nudged counts as int.MaxValue, so
    /// the cooldown check in CanNudge passes for new users.
    /// </summary>
    public int GetSecondsSinceLastNudge( string userId ) {
        if( recentyNudged.Contains( userId ) ) {
            return 0;
        }

        if( lastNudgeTime.ContainsKey( userId ) ) {
            return Epoch.Current() - (int) ( lastNudgeTime[ userId ] / 1000 );
        }

        return int.MaxValue;
    }

    /// <summary>
    /// Marks the nudge as pending and refreshes the buttons right away. The server callback then
    /// swaps the pending mark for the returned timestamp and refreshes again. On error only a log
    /// is written, and the user stays pending until the profile is reloaded.
    /// </summary>
    public void Nudge( string userId, string gameId ) {
        if( lastNudgeTime.ContainsKey( userId ) ) {
            lastNudgeTime.Remove( userId );
        }
        if( !recentyNudged.Contains( userId ) ) {
            recentyNudged.Add( userId );
        }

        UIManager.Instance.DoIfActive<MainPage>( ( page ) => {
            page.UpdateNudgeButtons();
        } );

        FirebaseFunctionsManager.NudgeGame(userId, gameId, ( serverTimestamp )=> {
            if( recentyNudged.Contains( userId ) ) {
                recentyNudged.Remove( userId );
            }
            lastNudgeTime[ userId ] = serverTimestamp;
            UIManager.Instance.DoIfActive<MainPage>( ( page ) => {
                page.UpdateNudgeButtons();
            } );
        }, OnServerError );
    }

    public void OnServerError( string error ) {
        BLLogger.LogError( "Server Error: " + error );
    }

    /// <summary>
    /// Recomputed on every read, so the value reflects the current badge components.
    /// </summary>
    public int ApplicationBadge {
        get {
            badgeComponents.RecomputeBadge();
            return badgeComponents.ApplicationBadge;
        }
    }

    #region Iap
    public void AddIAPTransaction( IapOffer offer ) {
        iapTransactionTimestamps.Add( new IapTransactionEntry( offer.IapOfferId ) );
    }

    /// <summary>
    /// Seconds since the most recent purchase of this offer. It returns Int64.MaxValue when the
    /// offer was never bought, so checks for "longer than N" pass.
    /// </summary>
    public long TimeSinceLastIap( string offerId ) {
        for( var i=iapTransactionTimestamps.Count - 1; i>=0; --i ) {
            if( iapTransactionTimestamps[ i ].iapOfferId == offerId ) {
                long now = Epoch.Current();
                var then = iapTransactionTimestamps[ i ].timestamp;
                var diff = now - then;
                return diff;
            }
        }
        return Int64.MaxValue;
    }
    #endregion Iap

    #region Ads
    /// <summary>
    /// Sets the expiry to the given number of days from now, 86400 seconds per day. A 7-day
    /// purchase gives now + 604800, replacing rather than extending any current expiry.
    /// </summary>
    public void OnAdBlockBought( int days ) {
        adBlockExpiration = Epoch.Current() + ( days * 60 * 60 * 24 );
    }

    public bool AreAdsBlocked {
        get {
            return adBlockExpiration > Epoch.Current();
        }
    }
    #endregion Ads

    #region Auth
    public static bool HasCredentialsOfType( LoginType type ) {
        return ( GetCredentialsOfType( type ) != null );
    }

    /// <summary>
    /// Maps the login type to a Firebase provider id and returns the first linked provider of the
    /// current Firebase user with that id, using that provider's user id as the login key. It
    /// returns null when no provider matches.
    /// </summary>
    public static LoginCredential GetCredentialsOfType( LoginType type ) {
        string firebaseName = string.Empty;
        switch( type ) {
        case LoginType.Anon:
            firebaseName = "???";
            break;
        case LoginType.Email:
            firebaseName = "password";
            break;
        case LoginType.Facebook:
            firebaseName = "facebook.com";
            break;
        default:
            break;
        }
        foreach ( IUserInfo info in FirebaseAuth.DefaultInstance.CurrentUser.ProviderData ) {
            if( info.ProviderId.Equals( firebaseName ) ) {
                return new LoginCredential( type, info.UserId );
            }
        }
        return null;
    }

    /// <summary>
    /// Requires both a Facebook provider linked in Firebase and an active login in the Facebook
    /// manager.
    /// </summary>
    public static bool IsFBConnected() {
        if( !User.HasCredentialsOfType( LoginType.Facebook ) ) {
            return false;
        }
        if( !FBManager.Instance.IsLoggedIn() ) {
            return false;
        }
        return true;
    }
    #endregion Auth

    /// <summary>
    /// Creates the counter on first use for a champ, then increments it and returns the count as
    /// tracked by TimedOccurences over the design XP window.
    /// </summary>
    public int IncrementAndGetNewChampMoveOccurence( string champId ) {
        if( !champIdToMoveOccurences.ContainsKey( champId ) ) {
            champIdToMoveOccurences[ champId ] = new TimedOccurences( GameManager.Instance.designInformation.xpWindowDuration );
        }

        var champOccurences = champIdToMoveOccurences[ champId ];
        champOccurences.IncrementOccurences();
        return champOccurences.occurences;
    }

    public void EnsurePlaySomeoneNewValueChosen() {
        if ( PlaySomeoneNewManager.NeedNewValue( PlaySomeoneNewValue ) ) {
            UpdatePlaySomeoneNewValue( PlaySomeoneNewManager.GetRandomValueForWrite() );
        }
    }

    /// <summary>
    /// Writes to the database first. The local value changes only in the success callback, so after
    /// a failed write it keeps its old value, such as -1, and a later
    /// EnsurePlaySomeoneNewValueChosen call can try again.
    /// </summary>
    private void UpdatePlaySomeoneNewValue( float _playSomeoneNewValue ) {
        GameManager.Instance.saveStateManager.FirebaseDatabaseManager.UpdatePlaySomeoneNewValue(
            GameManager.Instance.userData.serverUser.UserId,
            _playSomeoneNewValue,
            () => {
                PlaySomeoneNewValue = _playSomeoneNewValue;
            }, ( errorString ) => {
                BLLogger.LogError( errorString );

            } );
    }
}
