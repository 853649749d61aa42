/*
 * Tracks one player's run through a single campaign: the overall state, the current node index,
 * that node's cooldown lock and the campaign deadline, with all times in epoch seconds from
 * Epoch.Current(). A new run or a saved JSON object builds the state, AsJSONObject writes it back,
 * and ProgressToNextNode moves the run forward. Node cooldowns lapse lazily. Nothing ticks;
 * instead, reading ProgressNodeState or calling CheckForNodeTimerExpiration turns an elapsed
 * TimeLocked node Available. Campaign expiry is likewise applied only when
 * CheckForCampaignExpiration is called.
 */
using SimpleJSON;
using UnityEngine;


public class CampaignProgress {

    public enum CampaignState {
        Unavailable = 0, // not eligible to start yet
        InProgress = 1,
        Completed = 2,
        Expired = 3 // inactive and ineligible to reset yet
    }

    public enum NodeState {
        Unavailable = 0,
        TimeLocked = 1,
        Available = 2,
        Complete = 3
    }

    public bool HasSeenInitialAnim { get; private set; }
    public CampaignConfig Config { get; private set; }

    public CampaignState State { get; private set; }
    public int ProgressNodeIndex { get; private set; }
    private NodeState progressNodeState;
    public NodeState ProgressNodeState {
        get {
            // Checking first lets an elapsed cooldown unlock the node, so callers never see a
            // stale TimeLocked value.
            CheckForNodeTimerExpiration();
            return progressNodeState;
        }
    }
    public string InProgressGameId { get; private set; }
    public int NodeCooldownExpiration { get; private set; }
    /// <summary>
    /// Reads the field, not the property, so after the lock elapses but before any check the value
    /// drops to zero or below; it is -1 when the node is not time-locked.
    /// </summary>
    public int NodeCooldownTimeLeft {
        get {
            if (progressNodeState == NodeState.TimeLocked) {
                return NodeCooldownExpiration - Epoch.Current();
            }
            return -1;
        }
    }
    public int NodeCooldownCurrentSkipCost {
        get {
            //Handle for 0 cost (free) campaign nodes
            int nodeSkipCost = Config.nodes[ProgressNodeIndex].cooldownSkipCost;
            if(nodeSkipCost <= 0)
                return 0;

            // Scales the skip cost by the fraction of cooldown left. For a 3600 s cooldown costing
            // 10 with 1200 s left, 1200/3600*10 = 3.33, which rounds to 3. A time left of -1 or
            // one that has elapsed costs 0.
            int timeLeft = NodeCooldownTimeLeft;
            if (timeLeft <= 0)
                return 0;

            return (int)Mathf.Round((float)timeLeft / (float)Config.nodes[ProgressNodeIndex].nodeCooldown * nodeSkipCost);
        }
    }
    /// <summary>
    /// Epoch-seconds deadline, exposed only through CampaignTimeLeft while in progress, which
    /// returns -1 otherwise.
    /// </summary>
    int CampaignExpirationDate;
    public int CampaignTimeLeft {
        get {
            if (State == CampaignState.InProgress) {
                return CampaignExpirationDate - Epoch.Current();
            }
            return -1;
        }
    }


    public CampaignProgress(CampaignConfig campaign) {
        Config = campaign;
        State = CampaignState.InProgress;
        progressNodeState = NodeState.Available; // 0th node is always instantly available
        ProgressNodeIndex = 0;
        NodeCooldownExpiration = -1;
        InProgressGameId = null;
        // The deadline is fixed at creation as now plus the config's duration.
        CampaignExpirationDate = Epoch.Current() + campaign.duration;
        HasSeenInitialAnim = false;
    }

    public CampaignProgress(JSONObject obj, CampaignConfig campaign) {
        Config = campaign;
        State = (CampaignState)obj["State"].AsInt;
        ProgressNodeIndex = (int)obj["ProgressNodeIndex"];
        progressNodeState = (NodeState)obj["ProgressNodeState"].AsInt;
        // AsJSONObject writes timestamps as strings, so they are read back through AsDouble and
        // truncated to int.
        NodeCooldownExpiration = (int)obj["NodeCooldownExpiration"].AsDouble;
        if (obj["CampaignExpirationDate"] != null) {
            CampaignExpirationDate = (int)obj["CampaignExpirationDate"].AsDouble;
        }
        else {
            // A save without a deadline gets a new one counted from load time, not from the
            // original start.
            CampaignExpirationDate = Epoch.Current() + campaign.duration;
        }
        InProgressGameId = obj["InProgressGameId"];
        if (obj["HasSeenInitialAnim"] != null) {
            HasSeenInitialAnim = (bool)obj["HasSeenInitialAnim"];
        }
        else {
            HasSeenInitialAnim = false;
        }
    }

    public JSONObject AsJSONObject {
        get {
            JSONObject obj = new JSONObject();
            obj["State"] = (int)State;
            obj["ProgressNodeIndex"] = ProgressNodeIndex;
            // Going through the property can clear an elapsed lock, and because that happens
            // before the next line, such a lock is saved as Available with expiration -1.
            obj["ProgressNodeState"] = (int)ProgressNodeState;
            obj["NodeCooldownExpiration"] = NodeCooldownExpiration.ToString();
            if (InProgressGameId != null) {
                obj["InProgressGameId"] = InProgressGameId;
            }
            obj["CampaignExpirationDate"] = CampaignExpirationDate.ToString();
            obj["HasSeenInitialAnim"] = HasSeenInitialAnim;
            return obj;
        }
    }

    public void CheckForCampaignExpiration() {
        if (State != CampaignState.InProgress) {
            return;
        }
        // The test is strictly later than the deadline, so at the exact second the run stays in
        // progress with CampaignTimeLeft at 0.
        if (Epoch.Current() > CampaignExpirationDate) {
            State = CampaignState.Expired;
        }
    }

    public void CheckForNodeTimerExpiration() {
        if (progressNodeState == NodeState.TimeLocked && NodeCooldownTimeLeft <= 0) {
            progressNodeState = NodeState.Available;
            NodeCooldownExpiration = -1;
        }
    }

    void CampaignCompleted() {
        State = CampaignState.Completed;
    }

    public void SetNodeProgressState(NodeState state) {
        progressNodeState = state;
    }
    public void SetInProgressGameId(string id) {
        InProgressGameId = id;
    }
    public void MarkIntroSeen() {
        HasSeenInitialAnim = true;
    }

    public void ProgressToNextNode() {
        // At the last node the index does not advance. For example, with 3 nodes, index 2
        // completes the campaign and stays at 2.
        if (ProgressNodeIndex >= Config.nodes.Count - 1) {
            CampaignCompleted();
            return;
        }
        ProgressNodeIndex++;
        // The new node is locked until now plus its own cooldown; a cooldown of 0 leaves 0
        // seconds, which the check below treats as elapsed.
        progressNodeState = NodeState.TimeLocked;
        NodeCooldownExpiration = Epoch.Current() + Config.nodes[ProgressNodeIndex].nodeCooldown;
        CheckForNodeTimerExpiration(); // immediately expire the countdown if that node has no countdown
    }

    public NodeState GetStateForNodeIndex(int index) {
        // Nodes before the current one count as done and nodes after it as unavailable; only the
        // current node reports its live, possibly lock-expiring state.
        if (ProgressNodeIndex > index) {
            return NodeState.Complete;
        }
        if (ProgressNodeIndex < index) {
            return NodeState.Unavailable;
        }
        return ProgressNodeState;
    }
}
