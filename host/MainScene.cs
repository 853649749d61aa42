// The host's stand-in for the game's main scene: the objects Unity would load from it, built in code, with the
// serialized fields the scene fills (the rest get blank placeholders, as missing art does), then woken as Unity
// wakes a loaded scene (Awake, OnEnable; Start on the first frame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;

public static class MainScene
{
    // Prefab names (under Resources/Prefabs/UIPrefabs/) whose root class is not named like the popup.
    static readonly Dictionary<MenuPopups, string> popupPrefabs = new Dictionary<MenuPopups, string>
    {
        { MenuPopups.CampaignChestReveal, "CampaignChestRevealPopup" },
        { MenuPopups.CampaignLevelSelectPopup, "CampaignLevelPopup" },
        { MenuPopups.ClubMemberPopup, "MemberDetailsPopup" },
        { MenuPopups.FtuePopup, "FtueSlidePopup" },
        { MenuPopups.IapPopup, "IapsPage" },
        { MenuPopups.SwapTilesPopup, "SwapPopup" },
        { MenuPopups.TutorialHelpWithChampPopup, "TutorialHelpPopup" },
    };

    /// <summary>Builds the scene's objects and wakes them; the game starts on the next frame (GameManager.Start).</summary>
    public static void Build()
    {
        PrefabStructure.Add();
        TutorialPrefabs.Add();
        Engine.LoadScene(() =>
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("AssetManager").AddComponent<AssetManager>();
            new GameObject("WordFinder").AddComponent<WordFinder>();

            GameObject board = new GameObject("Board");
            BoardMechanic boardMechanic = board.AddComponent<BoardMechanic>();
            BoardVisualCreation boardVisualCreation = board.AddComponent<BoardVisualCreation>();
            boardMechanic.boardVisualCreation = boardVisualCreation;
            GameObject boardCamera = new GameObject("BoardCamera", typeof(Camera));
            Set(boardVisualCreation, "boardCam", boardCamera.AddComponent<BoardCamera>());
            // The tile and the outline that hints show on the board (BoardVisualCreation.CreateHintTile, HintRange)
            Set(boardVisualCreation, "letterHintPrefab", Resources.Load<LetterTile>("Prefabs/LetterHintTile"));
            Set(boardVisualCreation, "wordRangePrefab", Resources.Load<RangeOutline>("Prefabs/RangeOutline").gameObject);
            // The circle that darkens the board around a power's effect (BoardVisualCreation.ActivateDarkenCircle)
            Set(boardVisualCreation, "darkenCircle", Child(boardVisualCreation, "darkenCircle", typeof(SpriteRenderer)));

            GameObject managers = new GameObject("GameManager");
            GameManager gameManager = managers.AddComponent<GameManager>();
            gameManager.saveStateManager = managers.AddComponent<SaveStateManager>();
            gameManager.configManager = managers.AddComponent<ConfigManager>();
            gameManager.designInformation = managers.AddComponent<DesignInformation>();
            gameManager.designInformation.specialBoardColor = Enum.GetValues(typeof(SpecialBoardTileType)).Cast<SpecialBoardTileType>()
                .Distinct().Select(type => new SpecialBoardColor { tileType = type, sprite = new Sprite(), highlightSprite = new Sprite() }).ToList();
            gameManager.designInformation.DefaultGameSettings = "Default";
            gameManager.boardVisualCreation = boardVisualCreation;
            gameManager.powersContainer = new GameObject("Powers");
            gameManager.purchaser = managers.AddComponent<Purchaser>();

            UIManager uiManager = new GameObject("UIManager").AddComponent<UIManager>();
            uiManager.gameObject.AddComponent<Image>();
            ((RectTransform)uiManager.transform).sizeDelta = new Vector2(1080f, 1920f); // the canvas's reference size
            Set(uiManager, "safeAreaContainer", Child(uiManager, "SafeArea", typeof(Image)));
            Set(uiManager, "menuPagesNames", Enum.GetNames(typeof(MenuPages)).Select(n => n == "None" ? "" : n).ToList());
            Set(uiManager, "menuPopupsNames", Enum.GetValues(typeof(MenuPopups)).Cast<MenuPopups>()
                .Select(p => popupPrefabs.TryGetValue(p, out string name) ? name : p.ToString()).ToList());

            // A champ's tutorial is played on a game page of its own
            Set(uiManager, "tutorialPage", Resources.Load<TutorialPage>("Prefabs/UIPrefabs/TutorialPage"));
            Set(uiManager, "uiObjectiveToastsPrefab", Resources.Load<UIObjectivesProgressToast>("UIObjectivesProgressToast"));
            foreach (Component c in new Component[] { uiManager, boardMechanic, boardVisualCreation, gameManager.designInformation })
                Placeholders.Fill(c);
            // The top bar that drops down over pages without one (doobers fly to it) lies deeper: its level bar's fill
            foreach (ProgressBarController bar in uiManager.GetComponentsInChildren<ProgressBarController>(true))
                Placeholders.Fill(bar);
        });
    }

    static GameObject Child(Component parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
