using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// One mission slot of a user: the objective it holds, how far the user is, and its reward
/// </summary>
public class ObjectiveProgress
{
    private ObjectivesProgressManager manager;
    private string slotId;
    private string objectiveId;
    private Objective objective;
    private ObjectiveStatus status;
    private int progress;
    private int seenProgress;
    private int cooldown;
    private int expirationDate;
    private LettersCollectionItem letterReward;

    // The objective this slot completed last, so that the next pick is another one
    private List<string> recentlyCompletedObjectives;

    public ObjectiveProgress(ObjectivesProgressManager _manager, JSONObject obj)
    {
        this.manager = _manager;
        this.slotId = obj["SlotId"];
        if (obj["ObjectiveId"] != null)
        {
            this.objectiveId = obj["ObjectiveId"];
            this.objective = ObjectiveManager.Instance.ObjectiveForId(this.objectiveId);
        }
        this.status = (ObjectiveStatus)obj["Status"].AsInt;
        this.progress = obj["Progress"];
        this.seenProgress = obj["SeenProgress"];
        this.cooldown = obj["Cooldown"];
        this.expirationDate = obj["ExpirationDate"];
        if (obj["LetterReward"] != null)
        {
            this.letterReward = LettersCollectionManager.Instance.GetLettersCollectionItemWithId(obj["LetterReward"]);
        }
        this.recentlyCompletedObjectives = new List<string>();
        foreach (JSONNode node in obj["RecentlyCompletedObjectives"].AsArray)
        {
            this.recentlyCompletedObjectives.Add(node.Value);
        }
    }

    public ObjectiveProgress(ObjectivesProgressManager _manager, string _slotId)
    {
        this.manager = _manager;
        this.slotId = _slotId;
        this.status = ObjectiveStatus.NotStarted;
        this.recentlyCompletedObjectives = new List<string>();
    }

    #region SIMPLE GETTERS

    public string SlotId { get { return this.slotId; } }
    public Objective Objective { get { return this.objective; } }
    public ObjectiveStatus Status { get { return this.status; } }
    public int Progress { get { return this.progress; } }
    public int SeenProgress { get { return this.seenProgress; } }
    public int Cooldown { get { return this.cooldown; } }
    public int ExpirationDate { get { return this.expirationDate; } }
    public bool HasExpirationDate { get { return this.expirationDate > 0; } }
    public ItemGroup Reward { get { return this.objective.Reward; } }
    public LettersCollectionItem LetterReward { get { return this.letterReward; } }
    public IEnumerable<string> RecentlyCompletedObjectives { get { return this.recentlyCompletedObjectives; } }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject ret = new JSONObject();
            ret["SlotId"] = this.slotId;
            if (this.objectiveId != null)
            {
                ret["ObjectiveId"] = this.objectiveId;
            }
            ret["Status"] = (int)this.status;
            ret["Progress"] = this.progress;
            ret["SeenProgress"] = this.seenProgress;
            ret["Cooldown"] = this.cooldown;
            ret["ExpirationDate"] = this.expirationDate;
            if (this.letterReward != null)
            {
                ret["LetterReward"] = this.letterReward.Id;
            }
            JSONArray recent = new JSONArray();
            foreach (string id in this.recentlyCompletedObjectives)
            {
                recent.Add(id);
            }
            ret["RecentlyCompletedObjectives"] = recent;
            return ret;
        }
    }

    #endregion

    /// <summary>
    /// The saved objective is no longer in the config
    /// </summary>
    public bool IsErrorObjective()
    {
        return this.objectiveId != null && this.objective == null;
    }

    public bool IsExpired()
    {
        return this.HasExpirationDate && Epoch.Current() > this.expirationDate;
    }

    public bool HasUnseenProgress()
    {
        return this.progress != this.seenProgress;
    }

    public void MarkProgressSeen()
    {
        this.seenProgress = this.progress;
    }

    /// <summary>
    /// Counts an objective event towards the objective, and shows the progress in a toast
    /// </summary>
    public void OnObjectiveEvent(string eventType, JSONObject metaData)
    {
        if (this.status != ObjectiveStatus.InProgress || !this.objective.CountsEvent(eventType, metaData))
        {
            return;
        }
        int amount = metaData["Amount"];
        if (amount <= 0)
        {
            return;
        }

        this.progress = Mathf.Min(this.progress + amount, this.objective.RequiredAmount);
        if (this.progress >= this.objective.RequiredAmount)
        {
            this.status = ObjectiveStatus.Accomplished;
            this.manager.ComputeShouldNotifyUser();
        }

        UIObjectivesProgressToast toast = UIManager.Instance.InstantiateNewObjectiveToastPrefap();
        toast.Init(this);
        UIManager.AddToast(toast.gameObject);
    }

    /// <summary>
    /// Picks a new objective for the slot (once its cooldown is over): one of the slot's objectives the user is eligible for,
    /// not held by another slot, sharing no tag with them and not recently completed. Returns whether one was picked.
    /// </summary>
    public bool ChooseObjective(JSONObject userData, int now)
    {
        if (this.cooldown > now)
        {
            return false;
        }

        List<string> takenIds = new List<string>();
        List<string> takenTags = new List<string>();
        foreach (ObjectiveProgress p in this.manager.Progresses)
        {
            if (p != this && p.Objective != null)
            {
                takenIds.Add(p.Objective.Id);
                takenTags.AddRange(p.Objective.Tags);
            }
        }
        List<string> recent = this.manager.GetRecentlyCompletedObjectives();

        List<Objective> candidates = new List<Objective>();
        foreach (Objective o in ObjectiveSlotManager.Instance.SlotForId(this.slotId).Objectives)
        {
            if (takenIds.Contains(o.Id) || recent.Contains(o.Id) || o.Tags.Exists(tag => takenTags.Contains(tag)))
            {
                continue;
            }
            if (o.EligibilityFilter.DoesApply(userData))
            {
                candidates.Add(o);
            }
        }
        if (candidates.Count == 0)
        {
            return false;
        }

        this.objective = candidates[Random.Range(0, candidates.Count)];
        this.objectiveId = this.objective.Id;
        this.status = ObjectiveStatus.InProgress;
        this.progress = 0;
        this.seenProgress = 0;
        this.cooldown = 0;
        this.expirationDate = this.objective.UseDailyTimer ? this.manager.GetNextDailyExpiration() : 0;
        this.letterReward = this.ChooseLetterReward();

        AnalyticsManager.Instance.TrackObjectiveStarted(this.manager.User, this);
        return true;
    }

    /// <summary>
    /// A letter of an active collection the user does not own yet, that drops in this slot and is not the reward of another mission
    /// </summary>
    private LettersCollectionItem ChooseLetterReward()
    {
        List<LettersCollectionItem> letters = new List<LettersCollectionItem>();
        foreach (LettersCollectionItem item in this.manager.User.GetPossibleLettersCollectionItem())
        {
            if (item.DropGroups.Contains(this.slotId) && !this.manager.AlreadyHasInReward(item))
            {
                letters.Add(item);
            }
        }
        if (letters.Count == 0)
        {
            return null;
        }
        return letters[Random.Range(0, letters.Count)];
    }

    /// <summary>
    /// Gives the reward (and the letter) of a finished objective. A daily objective then shows as completed until the daily
    /// rotation; another one makes way for a new objective after the slot's cooldown.
    /// fromUser: collected from the UI (doobers, notification badge); else the caller updates the badge.
    /// </summary>
    /// <returns><c>true</c>, if the reward was collected.</returns>
    public bool Collect(bool fromUser)
    {
        if ((this.status != ObjectiveStatus.InProgress && this.status != ObjectiveStatus.Accomplished) || this.progress < this.objective.RequiredAmount)
        {
            return false;
        }

        User user = this.manager.User;
        user.AddItemGroup(this.objective.Reward, 1);
        if (this.letterReward != null)
        {
            user.AddQuantityForItem(this.letterReward.Item, 1);
        }
        if (fromUser)
        {
            UIManager.Instance.DooberLayer.SpawnDoobersFromBottomOfScreen(this.objective.Reward, 1);
        }
        AnalyticsManager.Instance.TrackObjectiveCompleted(user, this);

        this.recentlyCompletedObjectives = new List<string>();
        this.recentlyCompletedObjectives.Add(this.objective.Id);
        if (this.objective.UseDailyTimer)
        {
            this.status = ObjectiveStatus.Collected;
        }
        else
        {
            this.ClearObjective();
            this.cooldown = Epoch.Current() + ObjectiveSlotManager.Instance.SlotForId(this.slotId).Cooldown;
        }

        if (fromUser)
        {
            this.manager.ComputeShouldNotifyUser();
        }
        return true;
    }

    /// <summary>
    /// Drops the objective. fromUser: trashed from the UI, the slot waits its cooldown; else (daily rotation) a new one can start at once.
    /// </summary>
    public void Trash(bool fromUser)
    {
        if (this.status == ObjectiveStatus.InProgress || this.status == ObjectiveStatus.Accomplished)
        {
            AnalyticsManager.Instance.TrackObjectiveFailed(this.manager.User, this);
        }
        this.ClearObjective();
        if (fromUser)
        {
            this.cooldown = Epoch.Current() + ObjectiveSlotManager.Instance.SlotForId(this.slotId).Cooldown;
            this.manager.ComputeShouldNotifyUser();
        }
    }

    private void ClearObjective()
    {
        this.objective = null;
        this.objectiveId = null;
        this.status = ObjectiveStatus.NotStarted;
        this.progress = 0;
        this.seenProgress = 0;
        this.expirationDate = 0;
    }

    /// <summary>
    /// The collection is over: its letter is no longer a reward
    /// </summary>
    public void RemoveCollection(LettersCollection collection)
    {
        if (this.letterReward != null && this.letterReward.Collection == collection)
        {
            this.letterReward = null;
        }
    }
}
