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
        // The lobby's skin carousel clones its base cell, a champ skin cell
        Carousel carousel = Resources.Load<GameObject>("Prefabs/UIPrefabs/LobbyPage").GetComponentInChildren<Carousel>(true);
        carousel.baseCell = Child(carousel.transform, "ChampCarouselCell", typeof(ChampCarouselCell)).GetComponent<ChampCarouselCell>();
        Placeholders.Fill(carousel.baseCell, true);
        // A rack tile's and a board tile's mesh, whose material takes the player's colours
        Resources.Load<UIRackTile>("Tiles/RackChiclet").tileObject.AddComponent<MeshRenderer>();
        Resources.Load<LetterTile>("Tiles/Chiclet").tileObject.AddComponent<MeshRenderer>();
        // The information popup's two backgrounds each show a title and a text
        Transform info = Resources.Load<GameObject>("Prefabs/UIPrefabs/InformationPopup").transform;
        foreach (string background in new[] { "nonHelpBg", "helpBg" })
            foreach (string text in new[] { "Title", "Information" }) Child(info.Find(background), text, typeof(Text));
        // The club page's create tab loads the club create/edit page under another name
        Resources.Register("CreateOrEditClubPage", Resources.Load<CreateEditClubPage>("CreateOrEditClubPage").gameObject);
        // The chat pages' scroll views scroll the container of the messages
        ScrollContent(Resources.Load<GameObject>("Prefabs/UIPrefabs/UserChatPage"), "messagesContainer");
        ScrollContent((GameObject)Resources.Load("ClubChatPage"), "chatContentLayer");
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
