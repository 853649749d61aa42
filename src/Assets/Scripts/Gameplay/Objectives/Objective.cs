/*
 * Builds a mission from its config entry: the event type and filters, required amount, reward,
 * daily-timer flag, tags and icon. CountsEvent decides whether a reported event advances the
 * mission. AddNeededAssets lets the icon add its files to the needed assets before Icon is read.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// A mission: count RequiredAmount of the "Amount" of the objective events of type EventType whose metadata pass EventFilter.
/// Offered only to users that pass EligibilityFilter (checked against User.GetUserData()).
/// </summary>
public class Objective
{
    private DownloadableSprite icon;

    public Objective(string id, JSONObject config)
    {
        Id = id;
        Description = config["Description"];
        EventType = config["EventType"];
        EventFilter = Filter.GetFilter(config["EventFilter"].AsObject);
        EligibilityFilter = Filter.GetFilter(config["EligibilityFilter"].AsObject);
        RequiredAmount = config["RequiredAmount"];
        Reward = new ItemGroup(config, "Reward");
        UseDailyTimer = config["UseDailyTimer"];

        // Tags default to an empty list, so callers never get null.
        Tags = new List<string>();
        if (!string.IsNullOrEmpty(config["Tags"]))
        {
            // A comma-separated string such as "daily,pvp" becomes ["daily", "pvp"]. Spaces are
            // kept, so "a, b" yields " b".
            Tags = new List<string>(((string)config["Tags"]).Split(new char[] { ',' }));
        }

        icon = new DownloadableSprite(config["Icon"], AssetType.ObjectivesSprite);
    }

    public string Id { get; private set; }
    public string Description { get; private set; }
    public string EventType { get; private set; }
    public Filter EventFilter { get; private set; }
    public Filter EligibilityFilter { get; private set; }
    public int RequiredAmount { get; private set; }
    public ItemGroup Reward { get; private set; }
    public bool UseDailyTimer { get; private set; }
    public List<string> Tags { get; private set; }
    public Sprite Icon { get { return icon.Sprite; } }

    public bool CountsEvent(string eventType, JSONObject metaData)
    {
        // The type must match exactly and the metadata must pass EventFilter. Because the type
        // test comes first, the filter runs only for events of the matching type.
        return eventType == EventType && EventFilter.DoesApply(metaData);
    }

    public void AddNeededAssets()
    {
        icon.AddNeededAssets();
    }
}
