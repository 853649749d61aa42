/*
 * Shows a campaign's current node as a tappable cell. Init treats the node at ProgressNodeIndex as
 * a level, fills in the opponent, and shows one of three states: game in progress, new game
 * available, or cooldown. The cooldown state runs a coroutine that refreshes the timer each frame
 * and switches to the available state once time runs out. OnTap resumes the stored game when
 * hasActiveGame is set and otherwise opens the menu state for this node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CampaignMainPageCell : MonoBehaviour
{
    [SerializeField] private GameObject inProgressHolder;
    [SerializeField] private Text scoreLabel;
    [SerializeField] private Text movesLeftLabel;
    [SerializeField] private GameObject startGameHolder;
    [SerializeField] private GameObject cooldownHolder;
    [SerializeField] private Text cooldownTimer;
    [SerializeField] private Text opponentName;
    [SerializeField] private Image icon;
    [SerializeField] private GameObject easyBorder;
    [SerializeField] private GameObject mediumBorder;
    [SerializeField] private GameObject hardBorder;
    private CampaignProgress progress;
    private CampaignLevelNode level;
    private bool hasActiveGame;

    public void Init(CampaignProgress _progress)
    {
        progress = _progress;
        CampaignNode node = progress.Config.nodes[progress.ProgressNodeIndex];
        // The node must be a CampaignLevelNode, since initOpponentUI reads level right away and
        // the cast gives null for anything else.
        level = node as CampaignLevelNode;

        initOpponentUI();

        if (progress.InProgressGameId != null)
        {
            initInProgress();
        }
        else if (progress.ProgressNodeState == CampaignProgress.NodeState.Available)
        {
            initNewGameAvailable();
        }
        else
        {
            initCooldown();
        }
    }

    private void initOpponentUI()
    {
        AIPlayer opponent = AIPlayerManager.Instance.GetCampaignAiForId(level.campaignAiId);
        opponentName.text = opponent.UserName;
        icon.sprite = opponent.ProfileIconSprite;
        // Difficulty picks one border: 0–1 easy, 2–3 medium, 4 and up hard. For example, 3 shows
        // the medium border only.
        int difficulty = opponent.GetLogic().difficulty;
        easyBorder.SetActive(difficulty < 2);
        mediumBorder.SetActive(difficulty > 1 && difficulty < 4);
        hardBorder.SetActive(difficulty > 3);
    }

    private void initInProgress()
    {
        inProgressHolder.SetActive(true);
        startGameHolder.SetActive(false);
        cooldownHolder.SetActive(false);

        GameSummary summary = GameManager.Instance.userData.GetGameSummary(progress.InProgressGameId);
        // A missing summary falls back to the start-game state and leaves hasActiveGame false, so
        // a tap opens the menu instead of a missing game.
        if (summary == null)
        {
            initNewGameAvailable();
            return;
        }

        scoreLabel.text = summary.LocalPlayer.Score.ToString() + " vs " + summary.RemotePlayer.Score.ToString();
        int totalTurns = level.settings.TurnLimit;
        // This is clamped to at least 1. With TurnLimit 20 and 20 turns played, the label reads "1
        // move left" rather than 0.
        int turnsLeft = Math.Max(1, totalTurns - summary.turnsPlayed);

        if (turnsLeft == 1)
        {
            movesLeftLabel.text = "1 move left";
        }
        else
        {
            movesLeftLabel.text = turnsLeft.ToString() + " moves left";
        }

        hasActiveGame = true;
    }

    private void initNewGameAvailable()
    {
        inProgressHolder.SetActive(false);
        startGameHolder.SetActive(true);
        cooldownHolder.SetActive(false);
    }

    private void initCooldown()
    {
        inProgressHolder.SetActive(false);
        startGameHolder.SetActive(false);
        cooldownHolder.SetActive(true);

        // The coroutine is started by name, and the cell owns it for its lifetime.
        StartCoroutine("UpdateTimer");
    }

    private IEnumerator UpdateTimer()
    {
        while (true)
        {
            int timeLeft = progress.NodeCooldownTimeLeft;
            cooldownTimer.text = "Ready in " + UIObjectivesItem.formatTime(timeLeft, 2);
            // The check comes after the yield, so the timer text is shown for at least one frame
            // before the cell switches state.
            yield return new WaitForEndOfFrame();

            if (progress.NodeCooldownTimeLeft <= 0)
            {
                initNewGameAvailable();
                break;
            }
        }
    }

    public void OnTap()
    {
        if (hasActiveGame)
        {
            GameManager.Instance.stateMachine.ChangeState(GameStates.TookTurn,
                new Dictionary<string, object>() { { "gameId", progress.InProgressGameId } });
        }
        else
        {
            GameManager.Instance.stateMachine.ChangeState(GameStates.Menu,
                new Dictionary<string, object>()
                {
                    { "campaign", progress.Config },
                    { "node", progress.Config.GetNodeIndex(level) }
                });
        }
    }
}
