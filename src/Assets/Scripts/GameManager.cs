using Newtonsoft.Json;
using SimpleJSON;
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    [ SerializeField ] public GameObject powersContainer = null;

    public float lastInterval = 0;

    public SaveStateManager       saveStateManager;
    public EventManager           eventManager;
    public LocalSaveHandler       localSaveHandler;
    public ConfigManager          configManager;
    public UserData               userData;
    public DesignInformation      designInformation;
    public BoardVisualCreation    boardVisualCreation;
    public LevelCurveManager      playerLevelCurveManager;
    public LevelCurveManager      champLevelCurveManager;
    public ItemManager            itemManager;
    public DropGroupManager       dropManager;
    public ShopManager            shopManager;
    public IapManager             iapManager;
    public StateMachine           stateMachine;
    public Purchaser              purchaser;
    private  bool                 isConfigLoaded      = false;
    public bool                   IsConfigLoaded => isConfigLoaded;
    public static string          RunAttemptKey       = "runAttempt";
    private void Awake()
    {
        // Only allow one game manager
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }

        eventManager = new EventManager();
        userData = new UserData();
        localSaveHandler = new LocalSaveHandler();
        playerLevelCurveManager = new LevelCurveManager();
        champLevelCurveManager = new LevelCurveManager();
        itemManager = new ItemManager();
        dropManager    = new DropGroupManager();
        shopManager    = new ShopManager();
        iapManager     = new IapManager();
        stateMachine   = new StateMachine();

        isConfigLoaded = false;
    }

    private void Update()
    {
        if (isConfigLoaded && Instance.userData.currentGames.Count > 0)
        {
            AIPlayerManager.Instance.UpdateOnlineStatuses();
            userData.CheckForQueuedMove();
            if (Instance.userData.currentPlayingGame != null)
            {
                UIManager.Instance.DoIfActive((InGamePage page) => { page.CheckForQueuedMove(); });
            }
        }
    }

    void Start()
    {
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("devBuild", IsProdBuild() ? "false" : "true");
        Action initMethod = () =>
        {
            saveStateManager.InitFirebase();
            stateMachine.StartGame();
        };

        int runAttempts = PlayerPrefs.GetInt(RunAttemptKey, 0);
        if(runAttempts >= 3)
        {
            PlayerPrefs.SetInt(RunAttemptKey, 0);
            localSaveHandler.SetForceReauth();
            UIManager.Instance.OpenInformationPopupWithHelp("Load Error", "There was a problem trying to load your game.", initMethod);
        }
        else
        {
            PlayerPrefs.SetInt(RunAttemptKey, runAttempts + 1);
            initMethod();
        }
    }

    public void OnLoadingComplete()
    {
        LoadingTimeManager.LoadingIsComplete();
        PlayerPrefs.SetInt(RunAttemptKey, 0);
    }

    public void ConfigWasInitialized(Action onComplete)
    {
        eventManager.OnConfigDownloadedLoadStep?.Invoke();

        try
        {
            isConfigLoaded = true;
            AssetManager.Instance.ApplyConfig(configManager);
            designInformation.ApplyConfig(configManager);
            TileVisualsManager.Instance.ApplyConfig(configManager);
            SkinManager.Instance.ApplyConfig(configManager);
            ChampManager.Instance.ApplyConfig(configManager);
            playerLevelCurveManager.ApplyConfig("PlayerLevelCurve", configManager);
            champLevelCurveManager.ApplyConfig("ChampLevelCurve", configManager);
            itemManager.ApplyConfig(configManager);
            dropManager.ApplyConfig(configManager);
            shopManager.ApplyConfig(configManager);
            iapManager.ApplyConfig(configManager);
            ObjectiveManager.Instance.ApplyConfig(configManager);
            ObjectiveSlotManager.Instance.ApplyConfig(configManager);
            LettersCollectionManager.Instance.ApplyConfig(configManager);
            SoundManager.Instance.ApplyConfig(configManager);
            ChampRotationManager.Instance.ApplyConfig(configManager);
            RubberbandManager.Instance.ApplyConfig(configManager);
            BannerManager.Instance.ApplyConfig(configManager);
            RewardTierManager.Instance.ApplyConfig(configManager);
            FtueSlideDataManager.Instance.ApplyConfig(configManager);
            GameSettingsConfigManager.Instance.ApplyConfig(configManager);
            CampaignConfigManager.Instance.ApplyConfig(configManager);
            AITurnLogicConfigManager.Instance.ApplyConfig(configManager);

            AssetManager.Instance.InitializeAssetBundles();

            SkinManager.Instance.AddNeededAssets();
            ChampManager.Instance.AddNeededAssets();
            LettersCollectionManager.Instance.AddNeededAssets();
            TileVisualsManager.Instance.AddNeededAssets();
            itemManager.AddNeededAssets();
            ObjectiveManager.Instance.AddNeededAssets();
            designInformation.AddNeededAssets();
            BannerManager.Instance.AddNeededAssets();
            FtueSlideDataManager.Instance.AddNeededAssets();
            iapManager.AddNeededAssets();
            CampaignConfigManager.Instance.AddNeededAssets();
            AIPlayerManager.Instance.ApplyConfig(configManager);
            AIPlayerManager.Instance.AddNeededAssets();

            AssetManager.Instance.DownloadNeededFiles(() =>
            {
                SkinManager.Instance.InitAnimators();
                onComplete();
            });

            LoadingTimeManager.RecordLoadingStep(LoadingStep.ConfigApplied);
        }
        catch (Exception e)
        {
            BLLogger.LogException(e);
            UIManager.Instance
                .OpenInformationPopup("ERROR", e.ToString(), true);
        }
    }

    public static FirebaseInstanceEnum GetFirebaseInstance()
    {
        return FirebaseInstanceEnum.Prod;
    }

    public static bool IsAlphaBuild()
    {
#if UNITY_ANDROID      || !BL_IOS && ALPHA_BUILD
        return Application.identifier == "com.renratix.blalpha";
#elif BL_IOS
		return Application.identifier == "com.renratix.bloutbreak";
#else
        return false;
#endif
    }

    public static bool IsProdBuild()
    {
        return true;
    }

    public static bool IsAndroid()
    {
#if UNITY_ANDROID
        return true;
#else
        return false;
#endif
    }

    public static bool IsIos()
    {
#if UNITY_ANDROID
        return false;
#else
        return true;
#endif
    }
}
