using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A filter from config, checked against flat data such as User.GetUserData().
/// Config: { "<data key>": { "Min": n, "Max": n }, ... }; every key must be within its bounds (a missing data key counts as 0).
/// A filter with no keys applies, or never applies when made with GetFilterDefaultFalse.
/// </summary>
public class Filter
{
    private JSONObject conditions;
    private bool applyWhenEmpty;

    private Filter(JSONObject _conditions, bool _applyWhenEmpty)
    {
        conditions = _conditions;
        applyWhenEmpty = _applyWhenEmpty;
    }

    public static Filter GetFilter(JSONObject config)
    {
        return new Filter(config, true);
    }

    public static Filter GetFilterDefaultFalse(JSONObject config)
    {
        return new Filter(config, false);
    }

    public bool DoesApply(JSONObject data)
    {
        bool isEmpty = true;
        foreach (KeyValuePair<string, JSONNode> kvp in conditions)
        {
            isEmpty = false;
            double value = data[kvp.Key].AsDouble;
            if (kvp.Value["Min"] != null && value < kvp.Value["Min"].AsDouble)
            {
                return false;
            }
            if (kvp.Value["Max"] != null && value > kvp.Value["Max"].AsDouble)
            {
                return false;
            }
        }
        return !isEmpty || applyWhenEmpty;
    }
}
