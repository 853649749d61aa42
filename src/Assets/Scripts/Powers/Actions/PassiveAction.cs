/*
 * Abstract base for passive actions read from config. GetAction works as a factory that maps type
 * codes to each action's Make function. Subclasses run DoesApply and PerformAction as coroutines
 * that report through callbacks. PerformAction hands back what was done as ActionTaken records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

// What a triggered passive does; the config's "Type" names the action (its TypeCode)
public abstract class PassiveAction
{
    private static Dictionary<string, Func<JSONObject, PassiveAction>> constructors = null;

    protected int powerNumber;

    // Hidden by each action's own TypeCode
    public static string TypeCode => "PassiveAction";

    protected PassiveAction(JSONObject obj)
    {
        // A config without PowerNumber gets -1.
        powerNumber = obj["PowerNumber"] != null ? obj["PowerNumber"].AsInt : -1;
    }

    public abstract string GetTypeCode();

    public abstract IEnumerator DoesApply(Game game, Action<bool> callback);

    public abstract IEnumerator PerformAction(Champ champ, Game game, Action<List<ActionTaken>> callback);

    public static PassiveAction GetAction(JSONObject obj)
    {
        // The registry is filled on the first call only, so a new action type must be added here
        // to be found.
        if (constructors == null)
        {
            constructors = new Dictionary<string, Func<JSONObject, PassiveAction>>();
            constructors[AddValueToReachableTileAction.TypeCode] = AddValueToReachableTileAction.Make;
            constructors[BoardGrowthAction.TypeCode] = BoardGrowthAction.Make;
            constructors[BoostRackLetterAction.TypeCode] = BoostRackLetterAction.Make;
            constructors[DoubleNextWordAction.TypeCode] = DoubleNextWordAction.Make;
            constructors[HighlightMostBonusTilesAction.TypeCode] = HighlightMostBonusTilesAction.Make;
            constructors[HighlightPlayableWordsAction.TypeCode] = HighlightPlayableWordsAction.Make;
        }

        string type = obj["Type"];
        // An unregistered type throws instead of returning null.
        if (!constructors.ContainsKey(type))
        {
            throw new UnknownPassiveActionException("Unknown PassiveAction type: " + type);
        }

        // The Make function receives the whole config object.
        return constructors[type](obj);
    }
}
