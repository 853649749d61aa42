// The host's part of the prefabs that have no file here: the children the game's code looks up by name (Find), the
// components it expects beside a script, the cells that are prefabs of their own, the optional parts a prefab lacks
// and the steps a power's prefab lists, which a blank placeholder cannot know. Everything else of a prefab stays a
// blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

public static class PrefabStructure
{
    // The pages whose Show sets up the bottom tab bar, and the tabs of the bar
    static readonly MenuPages[] pagesWithTabBar = { MenuPages.MainPage, MenuPages.ObjectiveListPage, MenuPages.LettersCollectionPage,
        MenuPages.FriendsPage, MenuPages.ShopPage, MenuPages.ClubPage };
    static readonly string[] tabBarPages = { "MainPage", "ClubPage", "FriendsPage", "ShopPage", "MissionsPage" };
    static readonly string[] tabBarButtons = { "ShopButton", "ObjectivesButton", "GamesButton", "FriendsButton", "ClubButton" };

    // Cells that are prefabs of their own, not children of their page or popup (a live copy would update and show
    // with nothing in it): the page or popup, then the fields leading to the cell
    static readonly string[][] cellPrefabs = { new[] { "MissionToastsPopup", "toastPrefab" }, new[] { "ObjectiveListPage", "uiObjectivesPrefab" },
        new[] { "ObjectiveListPage", "uiObjectivesPrefabLast" }, new[] { "IapsPage", "iapElemPrefab" }, new[] { "IapsPage", "videoElemPrefab" },
        new[] { "ShopPage", "champsTab", "uiChampPrefab" }, new[] { "ShopPage", "skinsTab", "uiSkinPrefab" },
        new[] { "LobbyPage", "uiChampPrefab" }, new[] { "CampaignLobbyPopup", "uiChampPrefab" }, new[] { "BlankLettersPopup", "letterPrefab" },
        new[] { "SwapPopup", "letterTilePrefab" }, new[] { "MainPage", "uiGamesPrefab" }, new[] { "MainPage", "uiGamesPrefabLastCell" },
        new[] { "MyClubsPage", "memberCellPrefab" },
        new[] { "TrueSwapPowerPopup", "trueSwapTileContainer", "letterTilePrefab" }, new[] { "TrueSwapPowerPopup", "trueSwapSelectLetterContainer", "uiLetterPrefab" },
        new[] { "MorphLetterPopup", "letterSelectContainer", "uiLetterPrefab" } };
    // The club page's parts, loaded from the root of Resources (ClubPage.SetupPage), not from Prefabs/UIPrefabs/
    static readonly string[] clubParts = { "MyClubsPage", "ClubSearchPage" };
    // The club pages' lists (a club's page, its guest page): the page, then its section headers in the list's content,
    // in the order the page's sibling arithmetic places the member cells between them (SetupPage)
    static readonly string[][] clubLists = { new[] { "MyClubsPage", "leaderHeader", "officerHeader", "memberHeader", "requestsHeader", "inviteHeader" },
        new[] { "ClubSearchPage/detailsPagePrefab", "leaderHeader", "officerHeader", "memberHeader", "joinHeader" } };
    // Optional parts a prefab does not have: an outfit's cell shows no champ XP (UIChamp.UpdateUI)
    static readonly string[][] emptyFields = { new[] { "ShopPage", "skinsTab", "uiSkinPrefab", "ChampXpMeter" } };

    // Each power prefab's steps (ChampPower.powerSteps), in the order they run: a power's start step opens its popup, then
    // the step that takes the player's pick, or the one step that applies the power
    static readonly Dictionary<Type, Type[]> powerSteps = new Dictionary<Type, Type[]>
    {
        { typeof(BestPlayPower), new[] { typeof(BestPlayStep) } },
        { typeof(BestWordSlowRevealPower), new[] { typeof(BestWordSlowRevealStep) } },
        { typeof(BoardGrowthPower), new[] { typeof(BoardGrowthStep) } },
        { typeof(BonusHighlightPower), new[] { typeof(BonusHighlightStep) } },
        { typeof(BoosterPower), new[] { typeof(BoosterSelectTileStep) } },
        { typeof(DoubleNextWordPower), new[] { typeof(DoubleNextWordStep) } },
        { typeof(DoubleTriple), new[] { typeof(DoubleTripleStart), typeof(DoubleTripleSelectTile) } },
        { typeof(DowsingRodPower), new[] { typeof(DowsingRodHighlightTiles) } },
        { typeof(HighlightPlayableMovesPower), new[] { typeof(HighlightPlayableMovesStep) } },
        { typeof(HighlightPlayableTilesPower), new[] { typeof(HighlightPlayableTilesStep) } },
        { typeof(InfoPower), new[] { typeof(InfoStep) } },
        { typeof(MeteorPower), new[] { typeof(MeteorStartStep), typeof(MeteorSelectTileStep) } },
        { typeof(MorphLetter), new[] { typeof(MorphLetterStart), typeof(MorphLetterTileSelect), typeof(MorphLetterSelect) } },
        { typeof(NTileMoveDetector), new[] { typeof(NTileMoveDetectorHighlightStep) } },
        { typeof(PassTurnForPointsPower), new[] { typeof(PassTurnForPointsStep) } },
        { typeof(PlaceholderPower), new[] { typeof(PlaceholderStep) } },
        { typeof(ShootForTheStarsPower), new[] { typeof(ShootForTheStarsStartStep) } },
        { typeof(SwapFree), new[] { typeof(SwapFreeStart), typeof(SwapFreeTileSelect) } },
        { typeof(ThreeLetterDetector), new[] { typeof(ThreeLetterDetectorStart), typeof(ThreeLetterHighlightStep) } },
        { typeof(ThreePointSprinklePower), new[] { typeof(ThreePointSprinkleStep) } },
        { typeof(TrueSwapPower), new[] { typeof(TrueSwapStart), typeof(TrueSwapTileSelect), typeof(TrueSwapLetterSelect) } },
    };

    /// <summary>Adds the named children to the blank placeholders of the pages and popups.</summary>
    public static void Add()
    {
        Placeholders.Companions[typeof(ChampSprite)] = new[] { typeof(Image) };
        Placeholders.Companions[typeof(ProgressBarController)] = new[] { typeof(Image) };
        Placeholders.Companions[typeof(UIRackTile)] = new[] { typeof(TileIntroAnimation) };
        // A board square and a letter tile on it are hit by the board camera's rays (the powers' picks on the board)
        Placeholders.Companions[typeof(BoardTile)] = new[] { typeof(Collider) };
        Placeholders.Companions[typeof(LetterTile)] = new[] { typeof(Collider) };
        // A letter to pick in the power popups is a button
        Placeholders.Companions[typeof(SwapFreeUILetter)] = new[] { typeof(Button) };
        Placeholders.Companions[typeof(SwapUITile)] = new[] { typeof(Button) };
        Placeholders.Companions[typeof(TrueSwapUITile)] = new[] { typeof(Button) };
        // The pages that show the player's currencies carry the top bar (MenuPage.Show)
        foreach (MenuPages page in new[] { MenuPages.MainPage, MenuPages.ShopPage })
            Placeholders.Fill(Resources.Load<GameObject>("Prefabs/UIPrefabs/" + page).AddComponent<UITopBar>(), true);
        foreach (MenuPages page in pagesWithTabBar)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/UIPrefabs/" + page);
            AddTabs(Child(prefab.transform, "BottomTabBar", typeof(UIBottomTabBar)));
        }
        // InformationPopup.Setup: each background's "Title" and "Information" texts
        Transform information = Resources.Load<GameObject>("Prefabs/UIPrefabs/InformationPopup").transform;
        foreach (string background in new[] { "nonHelpBg", "helpBg" })
            foreach (string text in new[] { "Title", "Information" })
                Child(information.Find(background), text, typeof(Text));
        foreach (string[] path in cellPrefabs)
        {
            Component cell = (Component)Field(path, path.Length);
            cell.transform.SetParent(null, false);
            // UIObjectivesItem.SetUpBanner: each banner's "Description" text; the reward cell's letter (UIRewardItem.UpdateUI)
            // lies deeper than blank placeholders are filled
            if (cell is UIObjectivesItem item)
            {
                foreach (GameObject banner in new[] { item.activeBannerEasy, item.activeBannerMedium, item.activeBannerHard,
                    item.completeBannerEasy, item.completeBannerMedium, item.completeBannerHard })
                    Child(banner.transform, "Description", typeof(Text));
                Placeholders.Fill(item.uiRewardItemPrefab.lettersCollectionLetter, true);
            }
        }
        foreach (string[] path in emptyFields)
        {
            object holder = Field(path, path.Length - 1);
            holder.GetType().GetField(path[path.Length - 1], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(holder, null);
        }
        // The lobbies' skin carousels (a game's, a story level's) clone their base cell, a champ skin cell, and show three
        // cells, the selected one in the middle
        foreach (string lobby in new[] { "LobbyPage", "CampaignLobbyPopup" })
        {
            Carousel carousel = Resources.Load<GameObject>("Prefabs/UIPrefabs/" + lobby).GetComponentInChildren<Carousel>(true);
            carousel.numberOfVisualElements = 3;
            carousel.baseCell = Child(carousel.transform, "ChampCarouselCell", typeof(ChampCarouselCell)).GetComponent<ChampCarouselCell>();
            Placeholders.Fill(carousel.baseCell, true);
        }
        foreach (string[] list in clubLists)
        {
            string[] page = list[0].Split('/');
            Transform content = ((GameObject)Field(page.Append("scrollContentLayer").ToArray(), page.Length + 1)).transform;
            for (int i = 1; i < list.Length; i++)
                ((GameObject)Field(page.Append(list[i]).ToArray(), page.Length + 1)).transform.SetParent(content, false);
        }
        // A rack tile's, a board tile's and a hint tile's mesh, whose material takes the player's colours; a rack tile's
        // overlay (a selection border) is a mesh too
        Resources.Load<UIRackTile>("Tiles/RackChiclet").tileObject.AddComponent<MeshRenderer>();
        Resources.Load<UIRackTile>("Tiles/RackChiclet").transform.Find("tileOverlayPrefab").gameObject.AddComponent<MeshRenderer>();
        Resources.Load<LetterTile>("Tiles/Chiclet").tileObject.AddComponent<MeshRenderer>();
        Resources.Load<LetterTile>("Prefabs/LetterHintTile").tileObject.AddComponent<MeshRenderer>();
        // The game page's and the tutorial's game page's layout (a 1080x1920 canvas, the page at its centre): the board's
        // viewport lies between the game id line above the rack and the activity log under the header
        foreach (string page in new[] { "InGamePage", "TutorialPage" })
        {
            Transform inGamePage = Resources.Load<GameObject>("Prefabs/UIPrefabs/" + page).transform;
            inGamePage.Find("gameIdText").localPosition = new Vector3(0f, -576f, 0f);
            inGamePage.Find("playerActivityBgSmall").localPosition = new Vector3(0f, 576f, 0f);
            inGamePage.Find("rackStartGroove").localPosition = new Vector3(-525f, -710f, 0f);
            Placeholders.Fill(inGamePage.Find("optionsButton").gameObject.AddComponent<PressedObjectController>(), true);
            // Hidden until used: the input scrim over the board (while an animation plays), the emote dialog, the emote
            // bubbles and the move toast
            foreach (string hidden in new[] { "emoteScrim", "emoteDialog", "leftBubbleBackground", "rightBubbleBackground", "toastIconBackground" })
                inGamePage.Find(hidden).gameObject.SetActive(false);
            // The emote bubbles and the move toast show the message in a text of their own (InGamePage.ShowAnimAction)
            typeof(InGamePage).GetField("toastMessages", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(inGamePage.GetComponent<InGamePage>(),
                new[] { "leftBubbleBackground", "rightBubbleBackground", "toastIconBackground" }.Select(n => Child(inGamePage.Find(n), "message", typeof(Text)).GetComponent<Text>()).ToList());
        }
        // The club page's create tab loads the club create/edit page under another name
        Resources.Load<CreateEditClubPage>("CreateOrEditClubPage");
        // The main page's games list scrolls in a view that downloads the games again when pulled down
        Transform gamesView = Child(Resources.Load<GameObject>("Prefabs/UIPrefabs/MainPage").transform, "gamesScrollView", typeof(ScrollRect), typeof(UIGamesRefreshPull));
        gamesView.GetComponent<ScrollRect>().content = (RectTransform)Child(gamesView, "content");
        // The power prefabs (Resources "Prefabs/Powers/<class>") carry their steps
        foreach (KeyValuePair<Type, Type[]> power in powerSteps)
        {
            ChampPower prefab = Resources.Load<ChampPower>("Prefabs/Powers/" + power.Key.Name);
            var steps = (List<PowerStepBase>)typeof(ChampPower).GetField("powerSteps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(prefab);
            foreach (Type step in power.Value)
            {
                Component component = prefab.gameObject.AddComponent(step);
                Placeholders.Fill(component, true);
                steps.Add((PowerStepBase)component);
            }
        }
        // The chat pages' scroll views scroll the container of the messages
        ScrollContent(Resources.Load<GameObject>("Prefabs/UIPrefabs/UserChatPage"), "messagesContainer");
        ScrollContent(Resources.Load<GameObject>("ClubChatPage"), "chatContentLayer");
        // UIObjectivesProgressToast.SetUpBanner: each banner's "Description" text (the scene's UIManager holds the toast)
        UIObjectivesProgressToast toast = Resources.Load<UIObjectivesProgressToast>("UIObjectivesProgressToast");
        foreach (GameObject banner in new[] { toast.BannerEasy, toast.BannerMedium, toast.BannerHard })
            Child(banner.transform, "Description", typeof(Text));
        // The story map: a place for each of the campaign's four nodes, from the bottom of the map up
        CampaignMap map = Resources.Load<CampaignMap>("Campaign/CampaignMap");
        for (int i = 0; i < 4; i++)
        {
            Transform place = Child(map.transform, "Node" + i);
            place.localPosition = new Vector3(0f, -1800f + 400f * i, 0f);
            map.nodeLocations.Add(place.gameObject);
        }
        // The how-to-play popup's slides, the first one shown, and its arrows: no way back from the first
        HowToPlayPopup howToPlay = Resources.Load<HowToPlayPopup>("Prefabs/UIPrefabs/HowToPlayPopup");
        for (int i = 0; i < 3; i++)
        {
            howToPlay.slides.Add(Child(howToPlay.transform, "Slide" + i).gameObject);
            howToPlay.slides[i].SetActive(i == 0);
        }
        howToPlay.leftArrow.SetActive(false);
        // The chest's popup shows two rewards, each as a currency or a champ
        CampaignChestRevealPopup chest = Resources.Load<CampaignChestRevealPopup>("Prefabs/UIPrefabs/CampaignChestRevealPopup");
        for (int i = 0; i < 2; i++)
            foreach (string list in new[] { "rewardCurrencyRoot", "rewardChampRoot", "rewardChampImage", "rewardChampText", "rewardCurrencyImage", "rewardCurrencyText" })
                AddToList(chest, list, "Reward" + i);
    }

    // A new child of the component's object added to its list field (the child itself, or its component of the
    // list's type)
    static void AddToList(Component owner, string field, string child)
    {
        var list = (System.Collections.IList)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        Type type = list.GetType().GetGenericArguments()[0];
        Transform item = Child(owner.transform, field + child, type == typeof(GameObject) ? new Type[0] : new[] { type });
        list.Add(type == typeof(GameObject) ? (object)item.gameObject : item.GetComponent(type));
    }

    // The page or popup path[0], then the value of each field of path[1..length)
    static object Field(string[] path, int length)
    {
        object value = Resources.Load<GameObject>((clubParts.Contains(path[0]) ? "" : "Prefabs/UIPrefabs/") + path[0]).GetComponents<MonoBehaviour>().First(c => c.GetType().Name == path[0]);
        for (int i = 1; i < length; i++)
            value = value.GetType().GetField(path[i], BindingFlags.Instance | BindingFlags.NonPublic).GetValue(value);
        return value;
    }

    // UIBottomTabBar.Init: a child per page, each with the five buttons, each with a "Badge" holding a "Text"
    static void AddTabs(Transform tabBar)
    {
        foreach (string page in tabBarPages)
        {
            Transform tab = Child(tabBar, page);
            foreach (string name in tabBarButtons)
            {
                Transform button = Child(tab, name, typeof(Image), typeof(Button));
                button.GetComponent<Button>().targetGraphic = button.GetComponent<Image>();
                Child(Child(button, "Badge"), "Text", typeof(Text));
            }
        }
    }

    static void ScrollContent(GameObject page, string content)
    {
        page.GetComponentInChildren<ScrollRect>(true).content = (RectTransform)page.transform.Find(content);
    }

    static Transform Child(Transform parent, string name, params Type[] components)
    {
        return Placeholders.AddChild(parent, name, components).transform;
    }
}
