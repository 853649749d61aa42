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
        foreach (MenuPages page in pagesWithTabBar)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/UIPrefabs/" + page);
            AddTabs(Child(prefab.transform, "BottomTabBar", typeof(UIBottomTabBar)));
        }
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
