using System;
using System.Collections.Generic;
using SimpleJSON;

public class SecondChampManager {
    List<int> requiredMovesPerDay;
    int movesToStart;

    User user;
    int currentDayIndex = -1;
    int numMovesToday;
    int dayExpirationTimestamp;

    public SecondChampManager(User _user)
        : this(_user, null) {
    }

    public SecondChampManager(User _user, SimpleJSON.JSONObject data) {
        user = _user;

		GameManager.Instance.eventManager.OnObjectiveEvent += OnObjectiveEvent;

        ApplyConfig(GameManager.Instance.configManager);
        if (data != null) {
            ApplyJSON(data);
        }
    }

    public bool NotifyUser { get; private set; }

    public bool HasCompleted { get; private set; }

    // Whether the feature is in progress
    public bool IsActive { get; private set; }

    public int DayExpirationTimestamp {
        get { return dayExpirationTimestamp; }
    }

    public int CurrentDayIndex {
        get { return currentDayIndex; }
    }

    public int requiredMovesForDay(int dayIndex) {
        if (dayIndex < 0 || dayIndex >= requiredMovesPerDay.Count) {
            return 0;
        }

        return requiredMovesPerDay[dayIndex];
    }

    public int completedMovesForDay(int dayIndex) {
        // If day is after the current one, it can't be completed yet
        if (dayIndex > currentDayIndex) {
            return 0;
        }

        // If this is the current day, we count any moves we have made
        if (dayIndex == currentDayIndex) {
            return numMovesToday;
        }

        // If we are past the current day, we have by definition completed all the moves
        return requiredMovesForDay(dayIndex);
    }

    public bool CanMakeProgressToday() {
        // If the feature is not active, progress should not be happening
        if (!IsActive) {
            return false;
        }

        // If we have completed the required moves today, we can make no further progress
        if (requiredMovesForDay(currentDayIndex) == completedMovesForDay(currentDayIndex)) {
            return false;
        }

        return true;
    }

    ~SecondChampManager() {
        if (!HasCompleted) {
			GameManager.Instance.eventManager.OnObjectiveEvent -= OnObjectiveEvent;
        }
    }

    void ApplyConfig(ConfigManager config) {
        requiredMovesPerDay = new List<int>();
        var second = config.GetJsonObject("SecondChampSettings");

        var arr = ConfigManager.ConvertToArray(second["MovesByDay"].AsObject);
        foreach (var day in arr) {
            requiredMovesPerDay.Add(day.AsInt);
        }
        movesToStart = second["MovesToStart"].AsInt;
    }

    void ApplyJSON(SimpleJSON.JSONObject data) {
        NotifyUser = data["NotifyUser"];
        HasCompleted = data["HasCompleted"];
        IsActive = data["IsActive"];
        currentDayIndex = data["CurrentDayIndex"];
        numMovesToday = data["NumMovesToday"];
        dayExpirationTimestamp = (int)data["DayExpirationTimestamp"].AsDouble;

        // If it has completed or is no longer eligible, get us out of listening for events
        if (HasCompleted || !IsEligible) {
            GameManager.Instance.eventManager.OnObjectiveEvent -= OnObjectiveEvent;
        }
        else if (IsActive) {
            ValidateState();
            CheckForCompletion();
            CheckForDayAdvancement();
        }
    }

    public JSONObject AsJSONObject {
        get {
            var ret = new JSONObject();
            ret["NotifyUser"] = NotifyUser;
            ret["HasCompleted"] = HasCompleted;
            ret["IsActive"] = IsActive;
            ret["CurrentDayIndex"] = currentDayIndex;
            ret["NumMovesToday"] = numMovesToday;
            ret["DayExpirationTimestamp"] = dayExpirationTimestamp.ToString();
            return ret;
        }
    }

    void ValidateState() {
        if (currentDayIndex >= requiredMovesPerDay.Count) {
            currentDayIndex = requiredMovesPerDay.Count - 1;
        }

        if (numMovesToday > requiredMovesForDay(currentDayIndex)) {
            numMovesToday = requiredMovesForDay(currentDayIndex);
        }
    }

    void OnObjectiveEvent(string eventType, JSONObject metaData) {
        if (eventType != "MakeMove") {
            return;
        }

        // If not active, the player has not yet earned this, so let's see if they are eligible to start it
        if (!IsActive) {
            TryToStart();
            if (!IsActive) {
                return;
            }
        }

        CheckForDayAdvancement();

        // If no more progress is to be made today, we cannot track this move
        if (!CanMakeProgressToday()) {
            return;
        }

        numMovesToday++;

        // Track various metrics on move completions
        if (numMovesToday == 1) {
            // If this is the first one today, always send a Move Made event to know #s of people who are successfully progressing
            AnalyticsManager.Instance.TrackSecondChampDayMoveMade(user, currentDayIndex + 1); // +1 because analytics doesn't like 0 indexed things
        }
        else if (!CanMakeProgressToday()) {
            // If we complete the day's requirement, send the Day Completed event
            AnalyticsManager.Instance.TrackSecondChampDayCompleted(user, currentDayIndex + 1);
        }

        // Make the final check, since that might have been the last move
        CheckForCompletion();
    }

    void TryToStart() {
        // This should only run before the second champ has been earned
        if (IsActive || HasCompleted || !IsEligible) {
            return;
        }

        // If we are at the start point, let's get things kicked off
        if (user.Stats.TurnsPlayed + 1 == movesToStart) {
            IsActive = true;
            NotifyUser = true;
            currentDayIndex = 0;
            numMovesToday = 0;
            dayExpirationTimestamp = Epoch.Current() + 86400;

            AnalyticsManager.Instance.TrackSecondChampFeatureStarted(user);
        }
    }

    public void CheckForDayAdvancement() {
        if (!IsActive) {
            return;
        }

        // If the day has expired, we are ready for the next time
        if (dayExpirationTimestamp <= Epoch.Current()) {
            // Only a completed day moves on to the next one; the timeframe advances either way
            if (!CanMakeProgressToday()) {
                currentDayIndex++;
            }

            numMovesToday = 0;
            while (dayExpirationTimestamp <= Epoch.Current()) {
                dayExpirationTimestamp += 86400;
            }

            AnalyticsManager.Instance.TrackSecondChampDayStarted(user, currentDayIndex + 1);
        }
    }

    void CheckForCompletion() {
        if (!IsActive) {
            return;
        }

        if (currentDayIndex == (requiredMovesPerDay.Count - 1) && !CanMakeProgressToday()) {
            NotifyUser = true;
            HasCompleted = true;
            IsActive = false;
			GameManager.Instance.eventManager.OnObjectiveEvent -= OnObjectiveEvent;
        }
    }

    public void ClearNotifyStatus() {
        NotifyUser = false;
    }

    public Champ GetRewardChamp1() {
        if (IsActive == false && NotifyUser == false) {
            return null;
        }
        if (user.StarterChampId != GameManager.Instance.designInformation.TutorialChamp1) {
            return ChampManager.Instance.ChampForId(GameManager.Instance.designInformation.TutorialChamp1);
        }
        return ChampManager.Instance.ChampForId(GameManager.Instance.designInformation.TutorialChamp2);
    }

    public Champ GetRewardChamp2() {
        if (IsActive == false && NotifyUser == false) {
            return null;
        }
        if (user.StarterChampId != GameManager.Instance.designInformation.TutorialChamp3) {
            return ChampManager.Instance.ChampForId(GameManager.Instance.designInformation.TutorialChamp3);
        }
        return ChampManager.Instance.ChampForId(GameManager.Instance.designInformation.TutorialChamp2);
    }

    public int DaysLeft() {
        return requiredMovesPerDay.Count - CurrentDayIndex;
    }

    public bool IsEligible {
        get {
            return IsActive || user.Stats.TurnsPlayed < movesToStart;
        }
    }
}
