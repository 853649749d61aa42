/*
 * Holds the game's tunable design values and reads each of them from the config manager when the
 * component starts. Start passes GameManager.Instance.configManager to ApplyConfig. ApplyConfig
 * replaces every property: letter scores, bag contents, colours, timers, emote and club icon
 * catalogues, tutorial text and filters. Each config getter is given a fallback value to use.
 * Lookups such as GetLetterScore, getEmoteText and the club icon getters read the collections
 * ApplyConfig builds, so they only work after it has run. The static helpers convert between tile
 * codes and SpecialBoardTileType values, and upgrade tile types; they use no instance state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

[Serializable]
public struct LetterDistribution
{
    public string letter;
    public int letterAmount;
    /// <summary>
    /// Builds one bag entry from a config key/value pair. The key "BLANK" becomes a single space,
    /// so a blank tile is stored as " ". Every key is lowercased, so "E" with value 12 gives letter
    /// "e" and amount 12.
    /// </summary>
    public LetterDistribution(KeyValuePair<string, JSONNode> val)
    {
        letter = val.Key;
        if (letter == "BLANK")
        {
            letter = " ";
        }
        letter = letter.ToLower();
        letterAmount = val.Value.AsInt;
    }
}

[Serializable]
public struct LetterScore 
{
    public string letter;
    public int letterScore;
    /// <summary>
    /// Lowercases the letter so that it matches lookups in GetLetterScore. The value is cast
    /// straight to int through SimpleJSON's conversion.
    /// </summary>
    public LetterScore (KeyValuePair<string, JSONNode> val)
    {
        letter = val.Key.ToLower ();
        letterScore = (int) val.Value;
    }
}

public struct EmoteOption
{
    public string id;
    public string text;
    public float sortOrder;
    public bool showInPicker;

    /// <summary>
    /// Each field is filled through SimpleJSON's implicit conversions from the node's "ID", "Text",
    /// "SortOrder" and "ShowInPicker" entries.
    /// </summary>
    public EmoteOption(JSONObject node)
    {
        id = node["ID"];
        text = node["Text"];
        sortOrder = node["SortOrder"];
        showInPicker = node["ShowInPicker"];
    }
}

public class DesignInformation : MonoBehaviour
{
    public List<LetterScore> letterScoring { get; private set; }
    public List<LetterDistribution> initialBagDistribution { get; private set; }
    public Color lastPlayedWordColor { get; private set; }
    public Color defaultWordColor { get; private set; }
    public int bonusForUsingAllLetters { get; private set; }
    public List<Tuple<int, string>> celebrationThresholds { get; private set; }
    public List<string> matchmakingBlacklist { get; private set; }
    public int objectivesStartLevel { get; private set; }
    public int clubsStartLevel { get; private set; }
    public int dailyObjectiveRotation { get; private set; }
    public int dailyObjectiveOffset { get; private set; }
    public string tosLink { get; private set; }
    public string privacyPolicyLink { get; private set; }
    public string supportLink { get; private set; }
    public string tosAcceptTitle { get; private set; }
    public int EmotesLimit { get; private set; }
    public Dictionary<string, EmoteOption> allEmotes { get; private set; }
    public List<EmoteOption> emotesToDisplay { get; private set; }
    public Dictionary<string, ClubIconOption> allClubIcons { get; private set; }
    public List<ClubIconOption> clubIconsToDisplay { get; private set; }
    public int maxCompletedGamesToShow { get; private set; }
    public int xpWindowDuration { get; private set; }
    public bool ShowDebugInfo { get; private set; }
    public string TutorialChamp1 { get; private set; }
    public string TutorialChamp2 { get; private set; }
    public string TutorialChamp3 { get; private set; }
    /// <summary>
    /// Builds a new set on every read. If two tutorial champion ids are equal, the set holds fewer
    /// than three entries.
    /// </summary>
    public HashSet<string> TutorialChamps
    {
        get
        {
            return new HashSet<string>
            {
                TutorialChamp1,
                TutorialChamp2,
                TutorialChamp3
            };
        }
    }

    public string StarterChamp { get; private set; }
    public string InviteTemplate { get; private set; }
    public string InviteTitle { get; private set; }
    public int NudgeCooldownDuration { get; private set; }
    public int NudgeWaitDuration { get; private set; }
    public float BannerShowDuration { get; private set; }
    public float BannerSlideDuration { get; private set; }
    public int AdMoveThreshold { get; private set; }
    public int AdMoveInterval { get; private set; }
    public Color SwapTileColor1 { get; private set; }
    public Color SwapTileColor2 { get; private set; }
    public bool ShowVideoAdButton { get; private set; }
    public bool PrefixIAPsWithCfg { get; private set; }
    public string HelpMessage { get; private set; }
    public float StarterChampDelay { get; private set; }
    public Dictionary<string, string> MoveErrorMessages { get; private set; }
    public Dictionary<string, string> MoveErrorPopupMessages { get; private set; }
    public Dictionary<string, ItemGroup> configuredRewards { get; private set; }
    public float HighFramerateCooldown { get; private set; }
    public int PassesToEndGame { get; private set; }
    public string NextToLastPassTitle { get; private set; }
    public string NextToLastPassMessage { get; private set; }
    public string LastPassTitle { get; private set; }
    public string LastPassMessage { get; private set; }
    public int TargetSmartmatchQueue { get; private set; }
    public int SmartmatchQueueRedThresholdMilliseconds { get; private set; }
    public int OnlineTimeoutMilliseconds { get; private set; }
    public List<Tuple<List<string>, List<string>>> FtueGameText { get; private set; }
    public string FtueGameEndText { get; private set; }
    public string FtueGamePromptPlay { get; private set; }
    public string FtueCampaignText { get; private set; }
    public int ResignStaleSmartmatchThresholdSeconds { get; private set; }
    public int ResignStaleGameThresholdSeconds { get; private set; }
    public int SmartmatchGamesLimit { get; private set; }
    public string TooManySmartmatchesMessage { get; private set; }
    public string OnlineNowString { get; private set; }
    public float PreferLongestPercent { get; private set; }
    public bool ShowStoryModeStubs { get; private set; }
    public HashSet<string> SuppressedLoadingSteps { get; private set; }
    public string SinglePlayerRewardGroup { get; private set; }
    public bool HideChatToasts { get; private set; }
    public bool HideMoveToasts { get; private set; }
    public bool HideOnlineNowToasts { get; private set; }
    public float ChatToastDismissTime { get; private set; }
    public float MoveToastDismissTime { get; private set; }
    public float OnlineNowToastDismissTime { get; private set; }
    public int OnlineToastRateLimit { get; private set; }
    public int StartALeft { get; private set; }
    public int StartBLeft { get; private set; }
    public List<string> BotUsers { get; private set; }
    public int ExtraTurnCost { get; private set; }
    public Filter RateUsFilter { get; private set; }
    public Filter SurveyFilter { get; private set; }
    public string SurveyLink { get; private set; }
    /// <summary>
    /// Static, so every instance shares it. It is marked NonSerialized, so Unity keeps it out of
    /// saved component data.
    /// </summary>
    [NonSerialized]
    public static bool debugDisplayPlacement = false;
    /// <summary>
    /// A public field on a MonoBehaviour, so Unity fills it from the scene or prefab; ApplyConfig
    /// does not set it. The tile sprite and colour getters search this list by tile type.
    /// </summary>
    public List<SpecialBoardColor> specialBoardColor;
    /// <summary>
    /// Unlike the properties, this is a public field that Unity can serialize. ApplyConfig still
    /// overwrites it from config, with "Default" as the fallback.
    /// </summary>
    public string DefaultGameSettings;

    /// <summary>
    /// Unity calls this once before the first frame, so GameManager.Instance and its configManager
    /// must already exist at that point.
    /// </summary>
    public void Start ()
    {
        ApplyConfig(GameManager.Instance.configManager);
    }

    /// <summary>
    /// Does a linear search for the first entry whose tileType matches. If nothing matches, it
    /// falls back to index 5, so specialBoardColor needs at least six entries or this throws.
    /// </summary>
    public Sprite GetTileColor (SpecialBoardTileType _tileType)
    {
        for (int i = 0; i < specialBoardColor.Count; i++) {
            if (_tileType == specialBoardColor [i].tileType) {
                return specialBoardColor [i].sprite;
            }
        }
        return specialBoardColor [5].sprite;
    }

    /// <summary>
    /// Uses the same search and the same index-5 fallback as GetTileColor, but returns the
    /// highlighted sprite.
    /// </summary>
    public Sprite GetHighlightedTileColor (SpecialBoardTileType _tileType)
    {
        for (int i = 0; i < specialBoardColor.Count; i++) {
            if (_tileType == specialBoardColor [i].tileType) {
                return specialBoardColor [i].highlightSprite;
            }
        }
        return specialBoardColor [5].highlightSprite;
    }

    /// <summary>
    /// Uses the same search and index-5 fallback again, returning the entry's highlight particle
    /// colour.
    /// </summary>
    public Color GetHighlightedParticleColor (SpecialBoardTileType _tileType)
    {
        for (int i = 0; i < specialBoardColor.Count; i++) {
            if (_tileType == specialBoardColor [i].tileType) {
                return specialBoardColor [i].highlightParticleColor;
            }
        }
        return specialBoardColor [5].highlightParticleColor;
    }

    /// <summary>
    /// Does a linear, case-sensitive comparison against the lowercased letters loaded by
    /// ApplyConfig, so callers must pass lowercase. A letter that is not found, including "E" when
    /// only "e" is stored, scores 0.
    /// </summary>
    public int GetLetterScore (string _letter)
    {
        for (int i = 0; i < letterScoring.Count; i++) {
            if (_letter == letterScoring [i].letter) {
                return letterScoring [i].letterScore;
            }
        }
        return 0;
    }

    /// <summary>
    /// Each call replaces every collection with a new one instead of merging, so the method can run
    /// again after new config arrives. Most scalar values fall back to the literal given here when
    /// the key is absent.
    /// </summary>
    public void ApplyConfig(ConfigManager configManager)
    {
        letterScoring = configManager.GetList("LetterScoring.Default", val => new LetterScore(val));
        initialBagDistribution = configManager.GetList("BagDistributrions.Default", val => new LetterDistribution(val));

        lastPlayedWordColor = configManager.GetColor("DesignInformation.LastPlayedWordColor", Color.white);
        defaultWordColor = configManager.GetColor("DesignInformation.DefaultWordColor", new Color(16f / 255f, 9f / 255f, 44f / 255f));
        bonusForUsingAllLetters = configManager.GetInt("DesignInformation.BonusForUsingAllLetters", 35);
        ShowDebugInfo = configManager.GetBool("DesignInformation.ShowDebugInfo", false);
        objectivesStartLevel = configManager.GetInt("DesignInformation.ObjectivesStartLevel", 3);
        clubsStartLevel = configManager.GetInt("DesignInformation.ClubsStartLevel", 10);

        // Each entry becomes a (threshold, message) pair, read from the entry's "Threshold" and
        // "Message" fields.
        celebrationThresholds = configManager.GetList("DesignInformation.CelebrationThreshold", val => new Tuple<int, string>((int) val["Threshold"], (string) val["Message"]));
        // Entries are lowercased, so comparisons against this list need lowercase input.
        matchmakingBlacklist = configManager.GetList("DesignInformation.Matchmaking.Blacklist", val => ((string) val).ToLower());

        configuredRewards = new Dictionary<string, ItemGroup>();
        JSONObject rewards = configManager.GetJsonObject("DesignInformation.Rewards");
        // The constructor receives the whole rewards object plus one key, and each ItemGroup reads
        // its own section by that key.
        foreach(KeyValuePair<string, JSONNode> kvp in rewards)
        {
            configuredRewards.Add(kvp.Key, new ItemGroup(rewards, kvp.Key));
        }

        tosLink = configManager.GetString("DesignInformation.TOSLink", "https://www.studio-site.example/terms-of-service/");
        privacyPolicyLink = configManager.GetString("DesignInformation.PrivacyPolicyLink", "https://www.studio-site.example/privacy-policy/");
        supportLink = configManager.GetString("DesignInformation.SupportLink", "mailto:support@studio-site.example");
        tosAcceptTitle = configManager.GetString("DesignInformation.TosAcceptTitle", "Accept ToS");

        // These values are in seconds: the default rotation is 86400, one day, and the default
        // offset is 28800, eight hours.
        dailyObjectiveRotation = configManager.GetInt("DesignInformation.DailyObjectiveRotation", 24*60*60);
        dailyObjectiveOffset = configManager.GetInt("DesignInformation.DailyObjectiveOffset", 8*60*60);

        EmotesLimit = configManager.GetInt("DesignInformation.EmotesLimit", 10);
        allEmotes = new Dictionary<string, EmoteOption>();
        emotesToDisplay = new List<EmoteOption>();
		
        JSONArray emotes = configManager.GetJsonArray("EmoteOptions");
        foreach (JSONObject node in emotes)
        {
            EmoteOption option = new EmoteOption(node);

            // Dictionary.Add throws on a repeated id, so two emotes sharing an ID stop ApplyConfig
            // at this point. Every emote can be looked up by id, but only those with showInPicker
            // set are added to the display list.
            allEmotes.Add(option.id, option);
            if (option.showInPicker)
            {
                emotesToDisplay.Add(option);
            }
        }
        // Sorts in ascending sortOrder, with equal values comparing as 0. List.Sort is not stable,
        // so the order of ties is not fixed.
        emotesToDisplay.Sort((a, b) => a.sortOrder > b.sortOrder ? 1 : a.sortOrder < b.sortOrder ? -1 : 0);

        allClubIcons = new Dictionary<string, ClubIconOption>();
        clubIconsToDisplay = new List<ClubIconOption>();

        JSONArray clubIcons = configManager.GetJsonArray("ClubIconOptions");
        foreach (JSONObject node in clubIcons)
        {
            ClubIconOption option = new ClubIconOption(node);
                
            // Works like the emote loop above: a repeated club icon id throws, and only icons with
            // showInPicker set go into the picker list.
            allClubIcons.Add(option.id, option);
            if (option.showInPicker)
            {
                clubIconsToDisplay.Add(option);
            }
        }
        clubIconsToDisplay.Sort((a, b) => a.sortOrder > b.sortOrder ? 1 : a.sortOrder < b.sortOrder ? -1 : 0);

        maxCompletedGamesToShow = configManager.GetInt("DesignInformation.MaxCompletedGamesToShow", 10);

        TutorialChamp1 = configManager.GetString("DesignInformation.TutorialChamp1", "sherlock");
        TutorialChamp2 = configManager.GetString("DesignInformation.TutorialChamp2", "alice");
        TutorialChamp3 = configManager.GetString("DesignInformation.TutorialChamp3", "robin");

        StarterChamp = configManager.GetString("DesignInformation.StarterCham", "sherlock");
        // The defaults are in seconds: the cooldown is 172800, two days, and the wait is 86400,
        // one day.
        NudgeCooldownDuration = configManager.GetInt("DesignInformation.NudgeCooldownDuration", 2*24*60*60);
        NudgeWaitDuration = configManager.GetInt("DesignInformation.NudgeWaitDuration", 24*60*60);
        xpWindowDuration = configManager.GetInt("DesignInformation.XpWindowDuration", 24 * 60 * 60);
        BannerShowDuration = configManager.GetFloat("DesignInformation.BannerShowDuration", 8.0f);
        BannerSlideDuration = configManager.GetFloat("DesignInformation.BannerSlideDuration", 1.0f);

        // Alpha builds read their own config keys, but both branches share the same 10000
        // fallback.
        if (GameManager.IsAlphaBuild())
        {
            AdMoveThreshold = configManager.GetInt("DesignInformation.AdMoveThresholdALPHA", 10000);
            AdMoveInterval = configManager.GetInt("DesignInformation.AdMoveIntervalALPHA", 10000);          
        }
        else
        {
            AdMoveThreshold = configManager.GetInt("DesignInformation.AdMoveThreshold", 10000);
            AdMoveInterval = configManager.GetInt("DesignInformation.AdMoveInterval", 10000);            
        }

        // Clamps both values to at least 1, so a configured value of 0 or a negative value such as
        // -5 becomes 1.
        AdMoveThreshold = Math.Max(AdMoveThreshold, 1);
        AdMoveInterval = Math.Max(AdMoveInterval, 1);

        InviteTitle = configManager.GetString("DesignInformation.InviteTitle", "Invite Friends!");
        InviteTemplate = configManager.GetString("DesignInformation.InviteMessage", "IxsaFen is more fun with friends! Ask them to download and tell them your username is '{name}'!");

        ShowVideoAdButton = configManager.GetBool("DesignInformation.ShowVideoAdButton", false);

        PrefixIAPsWithCfg = configManager.GetBool("DesignInformation.PrefixIAPsWithCfg", true);

        HelpMessage = configManager.GetString("DesignInformation.HelpMessage", "For support, send an email to support@studio-site.example");

        MoveErrorMessages = configManager.GetDict("DesignInformation.MoveErrorMessages", val => (string)val.Value);
        MoveErrorPopupMessages = configManager.GetDict("DesignInformation.MoveErrorPopupMessages", val => (string)val.Value);

        SwapTileColor1 = configManager.GetColor ("DesignInformation.SwapTileColor1", new Color(31f / 255, 213f / 255, 226f / 255));
        SwapTileColor2 = configManager.GetColor ("DesignInformation.SwapTileColor2", new Color(31f / 255, 117f / 255, 152f / 255));

        HighFramerateCooldown = configManager.GetFloat("DesignInformation.HighFramerateCooldown", 2f);

		StarterChampDelay = configManager.GetFloat("DesignInformation.StarterChampDelay", 3f);

        PassesToEndGame = configManager.GetInt("DesignInformation.PassesToEndGame", 4);
        NextToLastPassTitle = configManager.GetString("DesignInformation.NextToLastPassTitle", "Are you sure you want to pass?");
        NextToLastPassMessage = configManager.GetString("DesignInformation.NextToLastPassMessage", "If you pass and your opponent passes as well, the game will end. Are you sure?");
        LastPassTitle = configManager.GetString("DesignInformation.LastPassTitle", "End The Game?");
        LastPassMessage = configManager.GetString("DesignInformation.LastPassMessage", "If you pass now, the game will end. Are you sure?");
        TargetSmartmatchQueue = configManager.GetInt("DesignInformation.TargetSmartmatchQueue", 15);

        // The default is 86,400,000 milliseconds, one day. This is below int.MaxValue, so the
        // multiplication does not overflow.
        SmartmatchQueueRedThresholdMilliseconds = configManager.GetInt("DesignInformation.SmartmatchQueueRedThresholdMilliseconds", 24*60*60*1000);

        OnlineTimeoutMilliseconds = configManager.GetInt("DesignInformation.OnlineTimeoutMilliseconds", 24 * 60 * 60 * 1000);

        // Reads numbered tutorial steps starting at 1. Each step needs both FtueInGameTextN and
        // FtueMenuTextN. If either is missing or empty, the loop ends and that step is not added.
        // For example, with in-game texts 1 and 2 but only menu text 1, the list gets one entry.
        // An optional "-prefix" key puts its text at the front of that step's list.
        int ftueIndex = 1;
        FtueGameText = new List<Tuple<List<string>, List<string>>>();
        while (true)
        {
            List<string> inGameText = new List<string>();
            var configKey = "DesignInformation.FtueInGameText" + ftueIndex;
            var text = configManager.GetString(configKey, string.Empty);
            if (string.IsNullOrEmpty(text))
            {
                break;
            }
            inGameText.Add(text);
            configKey = "DesignInformation.FtueInGameText" + ftueIndex + "-prefix";
            text = configManager.GetString(configKey, string.Empty);
            if (!string.IsNullOrEmpty(text))
            {
                // Inserting at index 0 places the prefix before the main text, giving the order
                // [prefix, text].
                inGameText.Insert(0, text);
            }

            List<string> menuText = new List<string>();
            configKey = "DesignInformation.FtueMenuText" + ftueIndex;
            text = configManager.GetString(configKey, string.Empty);
            // Leaving the loop here drops step N entirely, including the in-game text already read
            // for it.
            if (string.IsNullOrEmpty(text))
            {
                break;
            }
            menuText.Add(text);
            configKey = "DesignInformation.FtueMenuText" + ftueIndex + "-prefix";
            text = configManager.GetString(configKey, string.Empty);
            if (!string.IsNullOrEmpty(text))
            {
                menuText.Insert(0, text);
            }

            FtueGameText.Add(new Tuple<List<string>, List<string>>(inGameText, menuText));
            ftueIndex++;
        }

        FtueGameEndText = configManager.GetString("DesignInformation.FtueGameEndText", "Great! If you want to play someone, just use Quick Match. Or, find a friend by searching for their username.");
        FtueGamePromptPlay = configManager.GetString("DesignInformation.FtueGamePromptPlay", "It's your turn - make a word and hit play!");
        FtueCampaignText = configManager.GetString("DesignInformation.FtueCampaignText", "Let's go to story mode and get a game started!");
        // Both values are in seconds: the defaults are 432000, five days, and 864000, ten days.
        ResignStaleSmartmatchThresholdSeconds = configManager.GetInt("DesignInformation.ResignStaleSmartmatchThresholdSeconds", 5 * 24 * 60 * 60);
        ResignStaleGameThresholdSeconds = configManager.GetInt("DesignInformation.ResignStaleGameThresholdSeconds", 10 * 24 * 60 * 60);
        SmartmatchGamesLimit = configManager.GetInt("DesignInformation.SmartmatchGamesLimit", 10);
        TooManySmartmatchesMessage = configManager.GetString("DesignInformation.TooManySmartmatchesMessage", "You have too many pending smartmatches");

        OnlineNowString = configManager.GetString("DesignInformation.OnlineNowString", "<color=black>{name}</color> IS ONLINE NOW");

        PreferLongestPercent = configManager.GetFloat("DesignInformation.PreferLongestPercent", 50f);

        ShowStoryModeStubs = configManager.GetBool("DesignInformation.ShowStoryModeStubs", true);

        SuppressedLoadingSteps = new HashSet<string>();
        // Only the keys of this object are kept, as step names; the values are ignored.
        JSONObject suppressedLoadingSteps = configManager.GetJsonObject("DesignInformation.SuppressedLoadingSteps");
        foreach (var kvp in suppressedLoadingSteps)
        {
            SuppressedLoadingSteps.Add(kvp.Key);
        }

        SinglePlayerRewardGroup = configManager.GetString("DesignInformation.SinglePlayerRewardGroup", "SinglePlayerReward");

        HideChatToasts = configManager.GetBool("DesignInformation.HideChatToasts", false);
        HideMoveToasts = configManager.GetBool("DesignInformation.HideMoveToasts", false);
        HideOnlineNowToasts = configManager.GetBool("DesignInformation.HideOnlineNowToasts", false);
        ChatToastDismissTime = configManager.GetFloat("DesignInformation.ChatToastDismissTime", 3f);
        MoveToastDismissTime = configManager.GetFloat("DesignInformation.MoveToastDismissTime", 3f);
        OnlineNowToastDismissTime = configManager.GetFloat("DesignInformation.OnlineNowToastDismissTime", 3f);
        // The local property name differs from its config key, which ends in
        // "OnlineNowToastRateLimit".
        OnlineToastRateLimit = configManager.GetInt("DesignInformation.OnlineNowToastRateLimit", 120);

        StartALeft = configManager.GetInt("DesignInformation.StartALeft", 0);
        StartBLeft = configManager.GetInt("DesignInformation.StartBLeft", 1);

        DefaultGameSettings = configManager.GetString("DesignInformation.DefaultGameSettings", "Default");

        ExtraTurnCost = configManager.GetInt("DesignInformation.ExtraTurnCost", 20);

        // Builds the filter from the config object through GetFilterDefaultFalse, the same way as
        // SurveyFilter below.
        RateUsFilter = Filter.GetFilterDefaultFalse(configManager.GetJsonObject("DesignInformation.RateUsFilter"));
        
        SurveyFilter = Filter.GetFilterDefaultFalse(configManager.GetJsonObject("DesignInformation.SurveyFilter"));

        SurveyLink = configManager.GetString("DesignInformation.SurveyLink", "https://forms.gle/SURVEY_FORM_ID");
    }

    /// <summary>
    /// Returns an empty string for an unknown id instead of throwing. The dictionary exists only
    /// after ApplyConfig has run.
    /// </summary>
    public string getEmoteText(string emoteId)
    {
        if (allEmotes.ContainsKey(emoteId))
        {
            return allEmotes[emoteId].text;
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns null when the id is unknown, so callers must check the result.
    /// </summary>
    public ClubIconOption getClubIconOption(string clubIconId)
    {
        if (allClubIcons.ContainsKey(clubIconId))
        {
            return allClubIcons[clubIconId];
        }
        return null;
    }

    /// <summary>
    /// Returns the icon's sprite, or null when the id is unknown, matching getClubIconOption.
    /// </summary>
    public Sprite getClubIcon(string clubIconId)
    {
        if (allClubIcons.ContainsKey(clubIconId))
        {
            return allClubIcons[clubIconId].Icon; 
        }
        return null;
    }

    /// <summary>
    /// Maps a short, case-sensitive tile code to its enum value. Codes that begin with a digit map
    /// to x-prefixed members, so "4W" gives x4W. Any other string, including lowercase "tw", gives
    /// None.
    /// </summary>
    public static SpecialBoardTileType TileTypeForString(string s)
    {
        switch (s)
        {
        case "CN":
            return SpecialBoardTileType.CN;
        case "TW":
            return SpecialBoardTileType.TW;
        case "TL":
            return SpecialBoardTileType.TL;
        case "DW":
            return SpecialBoardTileType.DW;
        case "DL":
            return SpecialBoardTileType.DL;
        case "4W":
            return SpecialBoardTileType.x4W;
        case "4L":
            return SpecialBoardTileType.x4L;
        case "5W":
            return SpecialBoardTileType.x5W;
        case "5L":
            return SpecialBoardTileType.x5L;
        case "MR":
            return SpecialBoardTileType.MR;
        }
        return SpecialBoardTileType.None;
    }

    /// <summary>
    /// Returns a new list each call, starting with None and including each tile type named in
    /// TileTypeForString.
    /// </summary>
    public static List<SpecialBoardTileType> GetAllSpecialBoardTileTypes()
    {
        return new List<SpecialBoardTileType>
        {
            SpecialBoardTileType.None,
            SpecialBoardTileType.CN,
            SpecialBoardTileType.TW,
            SpecialBoardTileType.TL,
            SpecialBoardTileType.DW,
            SpecialBoardTileType.DL,
            SpecialBoardTileType.x4W,
            SpecialBoardTileType.x4L,
            SpecialBoardTileType.x5W,
            SpecialBoardTileType.x5L,
            SpecialBoardTileType.MR
        };
    }

    /// <summary>
    /// Raises a tile one step within its family: DW goes to TW, then x4W, then x5W, and DL goes to
    /// TL, then x4L, then x5L. x5W and x5L stay where they are, as do CN and MR. None, or any type
    /// not listed, maps to None.
    /// </summary>
    public static SpecialBoardTileType GetUpgradedTileType(SpecialBoardTileType type)
    {
        switch (type)
        {
            case SpecialBoardTileType.CN:
                return SpecialBoardTileType.CN;
            case SpecialBoardTileType.DW:
                return SpecialBoardTileType.TW;
            case SpecialBoardTileType.DL:
                return SpecialBoardTileType.TL;
            case SpecialBoardTileType.TW:
                return SpecialBoardTileType.x4W;
            case SpecialBoardTileType.TL:
                return SpecialBoardTileType.x4L;
            case SpecialBoardTileType.x4W:
                return SpecialBoardTileType.x5W;
            case SpecialBoardTileType.x4L:
                return SpecialBoardTileType.x5L;
            case SpecialBoardTileType.x5W:
                return SpecialBoardTileType.x5W;
            case SpecialBoardTileType.x5L:
                return SpecialBoardTileType.x5L;
            case SpecialBoardTileType.MR:
                return SpecialBoardTileType.MR;
        }
        return SpecialBoardTileType.None;
    }

    /// <summary>
    /// Passes the request on to each club icon. allClubIcons is created in ApplyConfig, so calling
    /// this earlier fails on a null collection.
    /// </summary>
    public void AddNeededAssets()
    {
        foreach(KeyValuePair<string, ClubIconOption> kvp in allClubIcons)
        {
            kvp.Value.AddNeededAssets();
        }
    }
}
