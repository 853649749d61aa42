/*
 * Keeps one progress record per campaign id and at most one active campaign, and links game events
 * to that campaign's progress. A level is tied to the manager by OnEnterGame, SetCampaignLevel or
 * the loading constructor. OnStartCampaignLevel records the game id, and OnCompleteCampaignLevel
 * clears it and, on a win at the current node, advances through OnCampaignNodeRewardCollected.
 * Completion or expiry runs OnFinishedActiveCampaign, which clears the active campaign but keeps
 * its record, so GetNextEligibleCampaign never offers that campaign again. Both constructors
 * subscribe to enter and exit game events, which stay attached until StopListeners is called.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CampaignProgressManager {

    /// <summary>
    /// Keyed by campaign id. An entry remains after a campaign ends and marks the campaign as
    /// already run.
    /// </summary>
    Dictionary<string, CampaignProgress> campaignProgress = new Dictionary<string, CampaignProgress>();
    CampaignConfig activeCampaign;
    /// <summary>
    /// The level node of the campaign game being played, or null otherwise; level start and
    /// completion events are ignored while it is null.
    /// </summary>
    CampaignLevelNode levelBeingPlayed;

    public CampaignProgressManager() {
        StartListeners();
    }
    public CampaignProgressManager(JSONObject obj) {
        if (obj["Campaigns"] != null) {
            JSONObject campaignsObj = obj["Campaigns"].AsObject;
            foreach (KeyValuePair<string, JSONNode> kvp in campaignsObj) {
                string campaignId = kvp.Key;
                // Each saved id is matched back to its config, so the record is rebuilt with that
                // config's nodes and duration.
                CampaignConfig config = CampaignConfigManager.Instance.CampaignForId(campaignId);
                campaignProgress[campaignId] = new CampaignProgress(kvp.Value.AsObject, config);
            }
        }
        if (obj["ActiveCampaignId"] != null) {
            activeCampaign = CampaignConfigManager.Instance.CampaignForId(obj["ActiveCampaignId"]);
        }
        // Restores the level being played when the user's current game was saved as a campaign
        // game.
        Game game = GameManager.Instance.userData.currentPlayingGame;
        if (game != null && !string.IsNullOrEmpty(game.CampaignLevelId)) {
            levelBeingPlayed = CampaignConfigManager.Instance.CampaignNodeForId(game.CampaignLevelId) as CampaignLevelNode;
        }
        StartListeners();
    }

    public CampaignConfig ActiveCampaign {
        get {
            return activeCampaign;
        }
    }
    public CampaignLevelNode CampaignLevelBeingPlayed {
        get {
            return levelBeingPlayed;
        }
    }
    public CampaignProgress ActiveProgress {
        get {
            if (activeCampaign != null) {
                // Expects a record for the active id; the Dictionary indexer throws
                // KeyNotFoundException if none exists.
                return campaignProgress[activeCampaign.campaignId];
            }
            return null;
        }
    }

    // Listeners

    public void StopListeners() {
        GameManager.Instance.eventManager.OnEnterGame -= OnEnterGame;
        GameManager.Instance.eventManager.OnExitGame -= OnExitGame;
    }
    public void StartListeners() {
        GameManager.Instance.eventManager.OnEnterGame += OnEnterGame;
        GameManager.Instance.eventManager.OnExitGame += OnExitGame;
    }

    public CampaignConfig GetNextEligibleCampaign() {
        // if a campaign is active, nothing could ever be eligible unless you start it
        if (activeCampaign != null) {
            return null;
        }
        // try starting any campaign
        JSONObject playerData = GameManager.Instance.userData.User.GetUserData();
        // Returns the first eligible campaign in the order GetAllCampaignIds yields them, skipping
        // every id that already has a record.
        foreach (string campaignId in CampaignConfigManager.Instance.GetAllCampaignIds()) {
            if (campaignProgress.ContainsKey(campaignId)) {
                continue;
            }
            CampaignConfig campaign = CampaignConfigManager.Instance.CampaignForId(campaignId);
            if (campaign.IsEligible(playerData)) {
                return campaign;
            }
        }
        return null;
    }

    public void CheckForExpiringCampaign() {
        if (activeCampaign == null) {
            return;
        }
        CampaignProgress progress = campaignProgress[activeCampaign.campaignId];
        // Expiry takes effect only when this runs, because CampaignProgress does not check its
        // deadline on its own.
        progress.CheckForCampaignExpiration();
        if (progress.State == CampaignProgress.CampaignState.Expired) {
            OnFinishedActiveCampaign();
        }
    }

    public void OnEnterGame(LocalGame game) {
        if (activeCampaign == null) {
            return;
        }
        string campaignId = game.gameDetail.CampaignId;
        // Games from another campaign, and games with no campaign id, leave the level being played
        // unchanged.
        if (activeCampaign.campaignId != campaignId) {
            return;
        }
        if (!string.IsNullOrEmpty(campaignId)) {
            CampaignNode campaignNode = CampaignConfigManager.Instance.CampaignNodeForId(game.gameDetail.CampaignLevelId);
            levelBeingPlayed = campaignNode as CampaignLevelNode;
            // A node that is not a CampaignLevelNode leaves the level null, so later level events
            // are ignored; the case is logged.
            if (levelBeingPlayed == null) {
                BLLogger.LogError("Entered a game marked as a campaign game, with invalid levelId");
            }
        }
    }
    public void OnExitGame(string game) {
        levelBeingPlayed = null;
    }

    public void StartCampaign(CampaignConfig campaign) {
        if (activeCampaign != null) {
            BLLogger.LogError("trying to start a campaign when one is already active");
            return;
        }
        activeCampaign = campaign;
        // Replaces any existing record for this id with a fresh run at node 0.
        campaignProgress[campaign.campaignId] = new CampaignProgress(campaign);
    }

    public void SetCampaignLevel(CampaignLevelNode level) {
        levelBeingPlayed = level;
    }
    public CampaignProgress GetProgressForCampaign(string campaignId) {
        if (campaignProgress.ContainsKey(campaignId)) {
            return campaignProgress[campaignId];
        }
        return null;
    }

    // Used for the popup details and the progress path
    public CampaignProgress.NodeState GetCampaignStateForNode(string campaignId, int nodeIndex) {
        if (campaignProgress.ContainsKey(campaignId)) {
            return campaignProgress[campaignId].GetStateForNodeIndex(nodeIndex);
        }
        return CampaignProgress.NodeState.Unavailable;
    }

    public void OnStartCampaignLevel(string gameId) {
        if (levelBeingPlayed == null || activeCampaign == null) {
            return;
        }
        CampaignProgress progress = campaignProgress[activeCampaign.campaignId];
        progress.SetInProgressGameId(gameId);
    }

    public void OnCompleteCampaignLevel(bool didWin) {
        if (levelBeingPlayed == null || activeCampaign == null) {
            return;
        }
        CampaignProgress progress = campaignProgress[activeCampaign.campaignId];
        // The game id is cleared on both a win and a loss; only a win can advance the run.
        progress.SetInProgressGameId(null);
        if (!didWin) {
            return;
        }
        int nodeIndex = activeCampaign.GetNodeIndex(levelBeingPlayed);
        // Only a win on the node the run currently sits at advances it; replaying an earlier,
        // lower-indexed node changes nothing.
        if (campaignProgress[activeCampaign.campaignId].ProgressNodeIndex == nodeIndex) {
            OnCampaignNodeRewardCollected(nodeIndex);
        }
    }

    // This is just being used as a generic way to update the campaign
    public void OnCampaignNodeRewardCollected(int nodeIndex) {
        if (activeCampaign == null) {
            // on campaign page, we use CollectCampaignNodeReward just to refresh the page
            return;
        }
        // if this is the current node we're at, progress to the next node
        if (campaignProgress[activeCampaign.campaignId].ProgressNodeIndex == nodeIndex) {
            campaignProgress[activeCampaign.campaignId].ProgressToNextNode();
            // A Completed state here means the last node was just finished. Otherwise listeners
            // get the newly reached index, whose node is time-locked unless its cooldown is 0.
            if (campaignProgress[activeCampaign.campaignId].State == CampaignProgress.CampaignState.Completed) {
                OnFinishedActiveCampaign();
            }
            else if (GameManager.Instance.eventManager.OnCampaignNodeUnlocked != null) {
                GameManager.Instance.eventManager.OnCampaignNodeUnlocked(campaignProgress[activeCampaign.campaignId].ProgressNodeIndex);
            }
        }
    }

    void OnFinishedActiveCampaign() {
        // Taken before activeCampaign is cleared, because ActiveProgress looks the record up
        // through it.
        CampaignProgress activeProgress = ActiveProgress;
        if (activeProgress == null) {
            return;
        }
        activeCampaign = null;

        // Show popup
        GameObject popup = UIManager.Instance.ShowPopup(MenuPopups.CampaignEndedPopup);
        // All cleanup waits for the popup's callback, which receives the final Completed or
        // Expired state.
        popup.GetComponent<CampaignEndedPopup>().Open(activeProgress.Config, activeProgress.State, () => {
            // The user is saved with an empty completion callback, so the cleanup below does not
            // wait for the save.
            GameManager.Instance.saveStateManager.UpdateUser(GameManager.Instance.userData.User, () => {
            });

            UIManager.Instance.DoIfActive((CampaignPage page) => {
                UIManager.Instance.ShowPage(MenuPages.MainPage);
            });

            // end current game if it is a campaign, close any campaign popups
            UIManager.Instance.DoIfActive((InGamePage page) => {
                Game game = page.GetLastRefreshedGame();
                // Only an in-game page showing a campaign-mode game is backed out of.
                if(game.GameStartMode == GameStartMode.Campaign) {
                    page.OnBackButton();
                }
            });

            UIManager.Instance.CloseIfOpenPopup(MenuPopups.CampaignLobbyPopup);
            UIManager.Instance.CloseIfOpenPopup(MenuPopups.CampaignGameOverPopup);
            UIManager.Instance.CloseIfOpenPopup(MenuPopups.CampaignMoreMovesPopup);
            UIManager.Instance.CloseIfOpenPopup(MenuPopups.CampaignTimerSkipPopup);
            UIManager.Instance.CloseIfOpenPopup(MenuPopups.CampaignLevelSelectPopup);
        });
    }
    public JSONObject AsJSONObject {
        get {
            JSONObject obj = new JSONObject();
            // An empty dictionary writes no Campaigns key, and the loading constructor reads that
            // as no records.
            if (campaignProgress.Count > 0) {
                JSONObject campaignsObj = new JSONObject();
                foreach (KeyValuePair<string, CampaignProgress> kvp in campaignProgress) {
                    campaignsObj[kvp.Key] = kvp.Value.AsJSONObject;
                }
                obj["Campaigns"] = campaignsObj;
            }
            if (activeCampaign != null) {
                // The expiration is stored in seconds and is -1 while the node is unlocked, so
                // 1234 is saved as "1234000" and no lock as "-1000". The records above were
                // already serialized, and that reset any elapsed lock to -1.
                obj["ActiveCampaignId"] = activeCampaign.campaignId;
                // the client stores this value in ms, follow that so that we can have subtick precision
                obj["ActiveCampaignNodeCooldown"] = (ActiveProgress.NodeCooldownExpiration * 1000d).ToString();
            }
            return obj;
        }
    }
}
