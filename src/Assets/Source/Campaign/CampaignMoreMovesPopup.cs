/*
 * Offers extra turns in a campaign game for soft currency. Show fills in the cost, the opponent
 * and the difficulty border. OnAddTurnTapped spends the cost, records analytics when a campaign
 * and level are active, extends the game and saves it behind a spinner. OnSaveComplete then closes
 * the popup and refreshes an open InGamePage. OnGiveUpTapped declines the extension and does the
 * same close and refresh without a save.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class CampaignMoreMovesPopup : MonoBehaviour
{
    [SerializeField] private Text opponentName;
    [SerializeField] private Text coinCost;

    [SerializeField] private Image opponentChamp;

    [SerializeField] private GameObject easyBorder;
    [SerializeField] private GameObject mediumBorder;
    [SerializeField] private GameObject hardBorder;

    private Game game;

    public void Show(Game _game)
    {
        game = _game;

        coinCost.text = GameManager.Instance.designInformation.ExtraTurnCost.ToString();

        AIPlayer opponent = game.RemotePlayer.AIPlayer;
        opponentChamp.sprite = opponent.ProfileIconSprite;
        opponentName.text = opponent.UserName + "?";

        int difficulty = opponent.GetLogic().difficulty;
        // Difficulty 0–1 shows the easy border, 2–3 medium, and 4 and up hard.
        easyBorder.SetActive(difficulty < 2);
        mediumBorder.SetActive(difficulty > 1 && difficulty < 4);
        hardBorder.SetActive(difficulty > 3);
    }

    public void OnAddTurnTapped()
    {
        int cost = GameManager.Instance.designInformation.ExtraTurnCost;
        string levelId = game.CampaignLevelId;
        // The price is a single-entry item group of soft currency at ExtraTurnCost.
        ItemGroup itemGroup = new ItemGroup(new Dictionary<string, int>() { { Item.SoftCurrency, cost } });
        // The failure callback is empty, so a failed spend leaves the popup open and the game
        // unchanged.
        GameManager.Instance.userData.User.TrySpendItemGroup(itemGroup, 1,
            () =>
            {
                CampaignProgressManager progressManager = GameManager.Instance.userData.User.campaignProgress;
                if (progressManager.ActiveCampaign != null && progressManager.CampaignLevelBeingPlayed != null)
                {
                    AnalyticsManager.Instance.TrackSoloMapBuyMoreTurns(
                        progressManager.ActiveCampaign,
                        progressManager.CampaignLevelBeingPlayed,
                        game,
                        cost);
                }

                game.OnBuyExtension();
                // The spinner stays up until OnSaveComplete closes it after the game and user are
                // saved.
                UIManager.ShowSpinner();
                GameManager.Instance.saveStateManager.UpdateGameAndUser(game, OnSaveComplete);
            },
            () => { },
            levelId, "CampaignBuyTurn");
    }

    public void OnSaveComplete()
    {
        UIManager.CloseSpinner();
        UIManager.Instance.Close(this);
        UIManager.Instance.DoIfActive((InGamePage page) => { page.RefreshUI(); });
    }

    public void OnGiveUpTapped()
    {
        game.OnDeclineExtension();
        UIManager.Instance.Close(this);

        UIManager.Instance.DoIfActive((InGamePage page) => { page.RefreshUI(); });
    }
}
