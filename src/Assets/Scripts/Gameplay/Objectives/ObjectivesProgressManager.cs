using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Manager for the objectives a user has
/// </summary>
public class ObjectivesProgressManager
{
    private User user;
    private ObjectivesStatus status;
    private List<ObjectiveProgress> progresses;
    private bool shouldNotifyUser;

    public int lastWelcomeShownTime;
    private int currentDailyExpiration;

    // If something triggers the ability to choose new objectives while we are already in the middle of it, 
    // we want to start again after we finish so that the player won't be starved for missions
    private static bool startAgain = false;

    private static bool startingAlready = false;

    #region SIMPLE GETTERS

    public User User
    {
        get { return this.user; }
    }

    public List<ObjectiveProgress> Progresses
    {
        get
        {
            return this.progresses;
        }
    }

    public bool ShouldNotifyUser
    {
        get
        {
            return this.shouldNotifyUser;
        }
    }

    public bool ShouldShowMissions
    {
        get { return this.status != ObjectivesStatus.Locked; }
    }

    public int LastWelcomeShownTime
    {
        get { return this.lastWelcomeShownTime; }
        set { this.lastWelcomeShownTime = value; }
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject ret = new JSONObject();
            ret["ObjectivesStatus"] = (int)this.status;
            JSONArray arr = new JSONArray();
            foreach (ObjectiveProgress p in this.progresses)
            {
                arr.Add(p.AsJSONObject);
            }
            ret["ObjectiveSlots"] = arr;
            ret["LastWelcomeShownTime"] = this.lastWelcomeShownTime;
            ret["CurrentDailyExpiration"] = this.currentDailyExpiration;
            return ret;
        }
    }

    #endregion

    public ObjectivesProgressManager(User _user, JSONObject obj)
    {
        this.user = _user;
        this.status = (ObjectivesStatus)obj["ObjectivesStatus"].AsInt;
        this.progresses = new List<ObjectiveProgress>();
        foreach (JSONObject p in obj["ObjectiveSlots"].AsArray)
        {
            this.progresses.Add(new ObjectiveProgress(this, p));
        }
        this.lastWelcomeShownTime = obj["LastWelcomeShownTime"];
        this.currentDailyExpiration = obj["CurrentDailyExpiration"];
        GameManager.Instance.eventManager.OnObjectiveEvent += this.OnObjectiveEvent;
        this.progresses.Sort((a,b) => ObjectiveSlotManager.Instance.SlotForId(a.SlotId).DisplayOrder.CompareTo(ObjectiveSlotManager.Instance.SlotForId(b.SlotId).DisplayOrder));
        this.ComputeShouldNotifyUser();
        this.UpdateStatus();
    }

    public ObjectivesProgressManager(User _user)
    {
        this.user = _user;
        this.status = ObjectivesStatus.Locked;
        this.progresses = new List<ObjectiveProgress>();
        GameManager.Instance.eventManager.OnObjectiveEvent += this.OnObjectiveEvent;
        this.lastWelcomeShownTime = 1234567890;
    }

    /// <summary>
    /// Completes any objectives that are done, gives reward to user, removes the quest, and starts a new one
    /// </summary>
    public void CollectFinishedRewards()
    {
        List<ObjectiveProgress> removedProgresses = new List<ObjectiveProgress>();
        foreach (ObjectiveProgress p in this.progresses)
        {
            if (p.Status == ObjectiveStatus.InProgress || p.Status == ObjectiveStatus.Accomplished)
            {
                if (p.Progress >= p.Objective.RequiredAmount)
                {
                    removedProgresses.Add(p);
                }
            }
        }
        foreach (ObjectiveProgress p in removedProgresses)
        {
            p.Collect(false);
        }
        if (removedProgresses.Count > 0)
        {
            this.ComputeShouldNotifyUser();
        }
    }

    /// <summary>
    /// Update the current status on whether the missions are unlocked or not
    /// </summary>
    public void UpdateStatus()
    {
        if (this.status == ObjectivesStatus.Locked && this.user.ChampLevels.MaxChampLevel() >= GameManager.Instance.designInformation.objectivesStartLevel)
        {
            this.status = ObjectivesStatus.Unviewed;
            this.ComputeShouldNotifyUser();
        }
    }

    ~ObjectivesProgressManager()
    {
        GameManager.Instance.eventManager.OnObjectiveEvent -= this.OnObjectiveEvent;
    }

    public void StopListeners()
    {
        GameManager.Instance.eventManager.OnObjectiveEvent -= this.OnObjectiveEvent;
    }

    private void OnObjectiveEvent(string eventType, JSONObject metaData)
    {
        // Don't record any new events until we have a valid list to compare to
        this.FailUndefinedObjectives();
        this.TryStartObjectives(Epoch.Current(), false);

        foreach (ObjectiveProgress p in this.progresses)
        {
            p.OnObjectiveEvent(eventType, metaData);
        }
    }

    public List<string> CurrentObjectives()
    {
        List<string> ret = new List<string>();
        foreach (ObjectiveProgress p in this.progresses)
        {
            if (p.Status != ObjectiveStatus.Hidden)
            {
                ret.Add(p.Objective.Id);
            }
        }
        return ret;
    }

    public List<string> CurrentTags()
    {
        List<string> ret = new List<string>();
        foreach (ObjectiveProgress p in this.progresses)
        {
            if (p.Status != ObjectiveStatus.Hidden)
            {
                foreach (string s in p.Objective.Tags)
                {
                    if (!ret.Contains(s))
                    {
                        ret.Add(s);
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Check to make sure each objective is defined 
    ///   (if they are not, then the player dbb is relying on a version of the Objective.cs local list that is out of date, 
    ///    and the player can't receive any Objectives because they can't be compared against Objective.cs entries)
    /// </summary>
    /// <returns><c>true</c>, if any objectives were failed, <c>false</c> otherwise.</returns>
    private bool FailUndefinedObjectives()
    {
        bool isChanged = false;
        List<ObjectiveProgress> failedObjectives = new List<ObjectiveProgress>();
        foreach (ObjectiveProgress p in this.progresses)
        {
            if (p.IsErrorObjective())
            {
                failedObjectives.Add(p);
            }
        }
        foreach (ObjectiveProgress p in failedObjectives)
        {
            this.progresses.Remove(p);
            isChanged = true;
        }
        this.progresses.Sort((a,b) => ObjectiveSlotManager.Instance.SlotForId(a.SlotId).DisplayOrder.CompareTo(ObjectiveSlotManager.Instance.SlotForId(b.SlotId).DisplayOrder));
        return isChanged;
    }

    /// <summary>
    /// Checks to see if all the objectives can be spawned and does so if yes
    /// </summary>
    public bool TryStartObjectives(int currentTime, bool saveIfChanged = true)
    {
        if (!ShouldShowMissions)
        {
            return false;
        }
        if (ObjectivesProgressManager.startingAlready)
        {
            startAgain = true;
            return false;
        }
        ObjectivesProgressManager.startingAlready = true;

        bool isChanged = false;

        // Check if the existing daily objectives have expired and need to be trashed
        if(currentTime>this.currentDailyExpiration)
        {
            List<ObjectiveProgress> removedProgresses = new List<ObjectiveProgress>();
            foreach (ObjectiveProgress p in this.progresses)
            {
                if (p != null && p.Objective != null && p.Objective.UseDailyTimer && p.IsExpired())
                {
                    removedProgresses.Add(p);
                }
            }
            foreach (ObjectiveProgress p in removedProgresses)
            {
                p.Trash(false);
                isChanged = true;
            }
        }

        if (this.FailUndefinedObjectives())
        {
            isChanged = true;
        }

        // Check how many objectives can be filled out
        Dictionary<string, int> slotsCanHave = new Dictionary<string, int>();
        Dictionary<string, int> numCurrSlots = new Dictionary<string, int>();
        List<string> objectiveSlotIds = new List<string>();
        foreach (ObjectiveSlot slot in this.user.PlayerLevel.ObjectiveSlots)
        {
            if (!slotsCanHave.ContainsKey(slot.SlotId))
            {
                numCurrSlots.Add(slot.SlotId, 0);
                slotsCanHave.Add(slot.SlotId, 0);
            }
            slotsCanHave[slot.SlotId] += 1;
        }
        foreach (ObjectiveProgress p in this.progresses)
        {
            if (!slotsCanHave.ContainsKey(p.SlotId))
            {
                numCurrSlots.Add(p.SlotId, 0);
                slotsCanHave.Add(p.SlotId, 0);
            }
            numCurrSlots[p.SlotId] += 1;
        }
        foreach(string key in slotsCanHave.Keys)
        {
            for (int missing = slotsCanHave[key] - numCurrSlots[key]; missing > 0; --missing)
            {
                objectiveSlotIds.Add(key);
            }
        }
        int numSlotsToAdd = this.user.PlayerLevel.ObjectiveSlots.Count - this.progresses.Count;

        // Add new slots
        for (int i = 0; i < numSlotsToAdd; ++i)
        {
            int typeNumber = UnityEngine.Random.Range(0,objectiveSlotIds.Count);
            this.progresses.Add(new ObjectiveProgress(this, objectiveSlotIds[typeNumber]));
            isChanged = true;
            objectiveSlotIds.RemoveAt(typeNumber);
        }

        // Update the Objectives For Slots
        JSONObject data = null;
        foreach (ObjectiveProgress p in this.progresses)
        {
            if (p.Status == ObjectiveStatus.NotStarted)
            {
                if (data == null)
                {
                    data = this.user.GetUserData();
                }
                if (p.ChooseObjective(data, currentTime))
                {
                    isChanged = true;
                }
            }
        }

        this.progresses.Sort((a,b) => ObjectiveSlotManager.Instance.SlotForId(a.SlotId).DisplayOrder.CompareTo(ObjectiveSlotManager.Instance.SlotForId(b.SlotId).DisplayOrder));

        if (currentTime > this.currentDailyExpiration)
        {
            this.currentDailyExpiration = this.GetNextDailyExpiration();
        }

        ObjectivesProgressManager.startingAlready = false;
        if (startAgain)
        {
            startAgain = false;
            if (this.TryStartObjectives(currentTime, false))
            {
                isChanged = true;
            }
        }

        if (saveIfChanged && isChanged)
        {
            GameManager.Instance.saveStateManager.UpdateUser(this.user, ()=>{} );
        }

        return isChanged;
    }

    /// <summary>
    /// Goes through the current progresses and sees which one need to notify the user that something new is happening (e.g. a Mission is complete)
    /// </summary>
    public void ComputeShouldNotifyUser()
    {
        this.shouldNotifyUser = false;
        foreach (ObjectiveProgress progress in this.progresses)
        {
            if (progress.Status == ObjectiveStatus.Accomplished) {
                this.shouldNotifyUser = true;
            }
        }
        if (this.status == ObjectivesStatus.Unviewed) {
            this.shouldNotifyUser = true;
        }
    }

    /// <summary>
    /// Called when the objective list is viewed, showing the NUX if it has not been seen yet
    /// </summary>
    public void OnObjectiveListViewed()
    {
        if (this.status == ObjectivesStatus.Unviewed)
        {
            this.ShowNux();
        }
    }

    /// <summary>
    /// Shows the NUX
    /// </summary>
    private void ShowNux()
    {
        UIManager.Instance.OpenInformationPopup("Missions!", "Welcome to the Mission System! Complete missions to earn the resources you need buy champs and outfits!", new System.Action(this.NuxShown), false);
    }

    /// <summary>
    /// Called when the NUX is shown
    /// </summary>
    private void NuxShown()
    {
        this.status = ObjectivesStatus.Unlocked;
        this.ComputeShouldNotifyUser();
        GameManager.Instance.userData.UpdateUserDetails();
    }

    /// <summary>
    /// Checks to see if the user is already has another ObjectiveProgress that has the given letters as Reward
    /// </summary>
    /// <returns><c>true</c>, if in reward was alreadyed, <c>false</c> otherwise.</returns>
    /// <param name="item">Item.</param>
    public bool AlreadyHasInReward(LettersCollectionItem item)
    {
        foreach (ObjectiveProgress p in this.progresses)
        {
            if (p.Status == ObjectiveStatus.InProgress || p.Status == ObjectiveStatus.Accomplished)
            {
                if(p.LetterReward == item)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void RemoveLetterRewardsForCollection(LettersCollection collection)
    {
        foreach (ObjectiveProgress p in this.progresses)
        {
            p.RemoveCollection(collection);
        }
    }

    public List<ObjectiveProgress> GetUnseenProgresses()
    {
        List<ObjectiveProgress> ret = new List<ObjectiveProgress>();
        foreach (ObjectiveProgress p in this.progresses)
        {
            if (p.Status == ObjectiveStatus.InProgress || p.Status == ObjectiveStatus.Accomplished)
            {
                if(p.HasUnseenProgress())
                {
                    ret.Add(p);
                }
            }
        }
        return ret;
    }

    public List<string> GetRecentlyCompletedObjectives()
    {
        List<string> ret = new List<string>();
        foreach (ObjectiveProgress p in this.progresses)
        {
            ret.AddRange(p.RecentlyCompletedObjectives);
        }
        return ret;
    }

    public int GetCurrentDailyExpiration()
    {
        return this.currentDailyExpiration;
    }

    public int GetNextDailyExpiration()
    {
        int rotation = GameManager.Instance.designInformation.dailyObjectiveRotation;
        int offset = GameManager.Instance.designInformation.dailyObjectiveOffset;
        return ((Epoch.Current() - offset)/rotation + 1)*rotation + offset;
    }
}
