// The host's part of the prefabs that have no file here: the children the game's code looks up by name (Find) and
// the components it expects beside a script, which a blank placeholder cannot know. Everything else of a prefab
// stays a blank placeholder.
using System;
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

    /// <summary>Adds the named children to the blank placeholders of the pages and popups.</summary>
    public static void Add()
    {
        Placeholders.Companions[typeof(ChampSprite)] = new[] { typeof(Image) };
        Placeholders.Companions[typeof(ProgressBarController)] = new[] { typeof(Image) };
        Placeholders.Companions[typeof(UIRackTile)] = new[] { typeof(TileIntroAnimation) };
        foreach (MenuPages page in pagesWithTabBar)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/UIPrefabs/" + page);
            AddTabs(Child(prefab.transform, "BottomTabBar", typeof(UIBottomTabBar)));
        }
        // The lobby's skin carousel makes its cells from a champ cell
        Carousel skinCarousel = Resources.Load<GameObject>("Prefabs/UIPrefabs/LobbyPage").GetComponentInChildren<Carousel>(true);
        skinCarousel.baseCell = Child(skinCarousel.transform, "ChampCarouselCell", typeof(ChampCarouselCell)).GetComponent<CarouselCell>();
        Placeholders.Fill(skinCarousel.baseCell, true);
        // The game page's layout (a 1080x1920 canvas, the page at its centre): the board's viewport lies between the game
        // id line above the rack and the activity log under the header
        Transform inGamePage = Resources.Load<GameObject>("Prefabs/UIPrefabs/InGamePage").transform;
        inGamePage.Find("gameIdText").localPosition = new Vector3(0f, -576f, 0f);
        inGamePage.Find("playerActivityBgSmall").localPosition = new Vector3(0f, 576f, 0f);
        inGamePage.Find("rackStartGroove").localPosition = new Vector3(-525f, -710f, 0f);
        Placeholders.Fill(inGamePage.Find("optionsButton").gameObject.AddComponent<PressedObjectController>(), true);
        // The information popup's texts, looked up by name under its two backgrounds
        Transform informationPopup = Resources.Load<GameObject>("Prefabs/UIPrefabs/InformationPopup").transform;
        foreach (string background in new[] { "nonHelpBg", "helpBg" })
        {
            Child(informationPopup.Find(background), "Title", typeof(Text));
            Child(informationPopup.Find(background), "Information", typeof(Text));
        }
        // The skins' default rack and board tiles: their tile mesh carries the player's colours
        Resources.Load<UIRackTile>(new Asset("RackChiclet", AssetType.LetterTile).GetResourceLocation()).tileObject.AddComponent<MeshRenderer>();
        Resources.Load<LetterTile>(new Asset("Chiclet", AssetType.LetterTile).GetResourceLocation()).tileObject.AddComponent<MeshRenderer>();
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

    static Transform Child(Transform parent, string name, params Type[] components)
    {
        return Placeholders.AddChild(parent, name, components).transform;
    }
}
