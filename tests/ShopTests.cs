/*
 * Drives a newly signed-up guest through the game's menus with GameRun, using Do to act and Until
 * or UntilPage to wait. It then checks currencies, champ ownership and the saved inventory after
 * shop purchases, store payments, rewarded videos and item-group grants. Coins come from
 * BuyCoinsPaid, which taps the coins tab's single offer while payments are allowed to succeed. The
 * in-memory user is read through the static User property, and the saved copy through
 * run.SavedUser(). A declined payment is detected by counting the analytics events recorded by the
 * DDNA singleton.
 */
using System.Collections.Generic;
using System.Linq;
using DeltaDNA;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The shop (champs for coins and gems), the in-app store behind the top bar's currencies, rewarded videos, and the
// inventory rules under them.
public class ShopTests
{
    /// <summary>
    /// Reads GameRun.User on every access, so each test sees the user of the run it is in rather
    /// than one captured earlier.
    /// </summary>
    static User User { get { return GameRun.User; } }

    static UIChamp Cell(ShopTabChamps champs, string champId)
    {
        // Single throws if no cell, or more than one cell, shows the champ, so a missing or
        // duplicated champ in the shop fails the test here.
        return champs.GetComponentsInChildren<UIChamp>().Single(cell => cell.champRef.ChampId == champId);
    }

    static ShopTabChamps OpenShop(GameRun run)
    {
        // The shop is reached through the bottom tab bar of whatever page is active, not through a
        // fixed page.
        run.Do(() => UIManager.Instance.GetActivePage().BottomTabBar.OnShopButton());
        run.UntilPage(MenuPages.ShopPage);
        return run.Page<ShopPage>().GetComponentInChildren<ShopTabChamps>();
    }

    // The top bar's coins open the store on the coins tab: its one offer (500 coins) and the rewarded video
    static IapsPage OpenCoinStore(GameRun run)
    {
        run.Do(() => UIManager.Instance.GetActivePage().GetComponent<UITopBar>().OnSoftCurrencyTapped());
        return run.Popup<IapsPage>(MenuPopups.IapPopup);
    }

    static UIIapElement CoinOffer(IapsPage store)
    {
        // Single fails the test unless the coins tab shows exactly one IAP offer, which every
        // caller of CoinOffer relies on.
        return store.GetComponentsInChildren<UIIapElement>().Single();
    }

    static void BuyCoinsPaid(GameRun run, IapsPage store)
    {
        // While this flag is false, a tap on the offer is declined and reported as buyIAPFailed
        // (see the store test). The finally block resets it, so a failed wait cannot leave later
        // purchases succeeding.
        UnityPurchasing.PaymentsSucceed = true;
        try
        {
            run.Do(() => CoinOffer(store).OnTap());
            // Waits on the saved copy rather than the in-memory user, so the grant has reached
            // storage. Earned equals 500 after one pack only for a user who has earned no coins
            // before.
            run.Until(() => run.SavedUser()["Inventory"]["Items"][Item.SoftCurrency]["Earned"].AsInt == 500, "the coins saved");
        }
        finally
        {
            UnityPurchasing.PaymentsSucceed = false;
        }
    }

    static int Events(string name)
    {
        // Counts every event of that name recorded so far, so callers compare the count with one
        // taken before the action.
        return Singleton<DDNA>.Instance.RecordedEvents.Count(e => e.Name == name);
    }

    [Fact]
    public void AChampBoughtWithCoinsIsOwnedAndSavedOnceConfirmed()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            IapsPage store = OpenCoinStore(run);
            BuyCoinsPaid(run, store);
            run.Do(() => store.closePage());
            ShopTabChamps champs = OpenShop(run);
            run.Do(() => Cell(champs, "alice").OnTap());

            // The first buy is cancelled to show that cancelling spends nothing; only the second,
            // confirmed buy goes through.
            run.Do(() => champs.OnBuyButton());
            run.Do(() => run.Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup).Cancel());
            Assert.Equal(500, User.QuantityForItemId(Item.SoftCurrency));
            run.Do(() => champs.OnBuyButton());
            run.Do(() => run.Popup<ConfirmationPopup>(MenuPopups.ConfirmationPopup).Confirm());

            // alice costs 300 coins: 500 earned minus 300 spent leaves 200, and the saved Spent
            // value below shows the same 300.
            Assert.Equal(200, User.QuantityForItemId(Item.SoftCurrency));
            Assert.Equal(OwnedStatus.Owned, User.GetOwnedStatus(ChampManager.Instance.ChampForId("alice")));
            Assert.True(UIManager.Instance.IsPopupActive(MenuPopups.InformationPopup));
            Assert.False(champs.transform.Find("buyButton").gameObject.activeSelf);
            run.Until(() => run.SavedUser()["Inventory"]["Items"]["alice"]["Earned"].AsInt == 1, "the champ saved");
            Assert.Equal(300, run.SavedUser()["Inventory"]["Items"][Item.SoftCurrency]["Spent"].AsInt);
        }
    }

    [Fact]
    public void TheShopSellsNoOwnedChampAndShowsWhatIsMissingForAChampTooDear()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            ShopTabChamps champs = OpenShop(run);

            // The starter champ is owned: no price, no buy button
            run.Do(() => Cell(champs, GameRun.Game.designInformation.StarterChamp).OnTap());
            Assert.False(champs.transform.Find("buyButton").gameObject.activeSelf);
            Assert.True(champs.transform.Find("ownedLabel").gameObject.activeSelf);

            // The new guest has 0 coins, so buying nova opens NotEnoughPopup instead of a
            // confirmation, and nothing is spent or owned.
            run.Do(() => Cell(champs, "nova").OnTap());
            run.Do(() => champs.OnBuyButton());
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.ConfirmationPopup));
            Assert.Equal(0, User.QuantityForItemId(Item.SoftCurrency));
            Assert.Equal(OwnedStatus.UnOwned, User.GetOwnedStatus(ChampManager.Instance.ChampForId("nova")));
            NotEnoughPopup notEnough = run.Popup<NotEnoughPopup>(MenuPopups.NotEnoughPopup);
            Assert.Contains(notEnough.GetComponentsInChildren<Text>(), text => text.text == "Get More Coins");

            // "Get it" opens the store on the coins tab
            run.Do(() => notEnough.GetIt());
            Assert.False(UIManager.Instance.IsPopupActive(MenuPopups.NotEnoughPopup));
            Assert.NotNull(CoinOffer(run.Popup<IapsPage>(MenuPopups.IapPopup)));
        }
    }

    [Fact]
    public void TheStoreGrantsTheCoinPackOnlyWhenThePurchaseIsPaid()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            IapsPage store = OpenCoinStore(run);
            // The offer as the config describes it (the store has no catalogue of its own)
            Assert.Equal("500 Coins", CoinOffer(store).transform.Find("iapDesc").GetComponent<Text>().text);
            Assert.Equal("$0.99", CoinOffer(store).transform.Find("price").GetComponent<Text>().text);

            // The failure count is taken before the tap, since the recorded events may already
            // hold earlier failures.
            int failures = Events("buyIAPFailed");
            // PaymentsSucceed is false at this point, so this payment is declined and no coins are
            // granted.
            run.Do(() => CoinOffer(store).OnTap());
            run.Until(() => Events("buyIAPFailed") == failures + 1, "the declined payment reported");
            Assert.Equal(0, User.QuantityForItemId(Item.SoftCurrency));

            BuyCoinsPaid(run, store);
            Assert.Equal(500, User.QuantityForItemId(Item.SoftCurrency));
            // The store popup stays open after a paid purchase.
            Assert.True(UIManager.Instance.IsPopupActive(MenuPopups.IapPopup));
        }
    }

    [Fact]
    public void AWatchedRewardedVideoGrantsThePlacementsRewardOrOneOfTheDropsOfTheGroupItNames()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            IncentVideoElement video = OpenCoinStore(run).GetComponentInChildren<IncentVideoElement>();
            Assert.True(video.GetComponentInChildren<Button>().interactable);

            run.Do(() => video.OnTap());

            // The first tap grants the placement's own reward at once: the in-memory quantity
            // equals PlacementRewardAmount before the save is awaited.
            Assert.Equal(IronSource.PlacementRewardAmount, User.QuantityForItemId(IronSource.PlacementRewardName));
            run.Until(() => run.SavedUser()["Inventory"]["Items"][IronSource.PlacementRewardName]["Earned"].AsInt == IronSource.PlacementRewardAmount,
                "the reward saved");

            // The placement's reward name is kept so the finally block can restore it, and later
            // tests get the normal reward back.
            string placementReward = IronSource.PlacementRewardName;
            // The balances before the second video, so the grant can be measured as a difference.
            int coins = User.QuantityForItemId(Item.SoftCurrency), gems = User.QuantityForItemId(Item.HardCurrency);
            IronSource.PlacementRewardName = "VideoReward"; // the config's drop group: 25 coins (weight 3) or 2 gems (weight 1)
            try
            {
                run.Do(() => video.OnTap());
            }
            finally
            {
                IronSource.PlacementRewardName = placementReward;
            }

            var reward = (User.QuantityForItemId(Item.SoftCurrency) - coins, User.QuantityForItemId(Item.HardCurrency) - gems);
            // Either drop passes, since only one is picked by weight; the assert message shows the
            // pair actually granted.
            Assert.True(reward == (25, 0) || reward == (0, 2), reward.ToString());
        }
    }

    [Fact]
    public void ItemGroupsAreGrantedThroughTheGroupsTheyNameAndXpGoesToThePlayersLevel()
    {
        using (GameRun run = new GameRun())
        {
            run.SignUpAsGuest();
            // XP is read before the grant, since signing up may already have given some.
            int xp = User.PlayerLevel.LifetimeXpEarned;

            // "SinglePlayerReward" is the config's item group {SoftCurrency: 50, XP: 10}
            run.Do(() => User.AddItemGroup(new ItemGroup(new Dictionary<string, int> { { "SinglePlayerReward", 2 }, { Item.HardCurrency, 3 } }), 1));

            // Two SinglePlayerReward groups give 2 × 50 = 100 coins and 2 × 10 = 20 XP. The 3 gems
            // are granted directly, as a plain item.
            Assert.Equal(100, User.QuantityForItemId(Item.SoftCurrency));
            Assert.Equal(3, User.QuantityForItemId(Item.HardCurrency));
            Assert.Equal(xp + 20, User.PlayerLevel.LifetimeXpEarned);
            // XP is not kept as an inventory item: it goes to PlayerLevel, so its quantity stays
            // 0.
            Assert.Equal(0, User.QuantityForItemId("XP"));
        }
    }
}
