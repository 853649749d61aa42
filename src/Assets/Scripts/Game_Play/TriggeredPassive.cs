using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

// A champ's passive that acts by itself at a moment of the game: config { "Trigger": TriggerTime name,
// "Type": PassiveAction TypeCode, ...the action's own keys }
public class TriggeredPassive
{
    private TriggerTime trigger;
    private PassiveAction action;

    public TriggeredPassive(JSONObject obj)
    {
        trigger = ((string)obj["Trigger"]).ToEnum<TriggerTime>();
        action = PassiveAction.GetAction(obj);
    }

    public IEnumerator DoesApply(TriggerTime time, Game game, Action<bool> callback)
    {
        if (time != trigger)
        {
            callback.Invoke(false);
            yield break;
        }

        yield return BoardMechanic.Instance.StartCoroutine(action.DoesApply(game, callback));
    }

    public IEnumerator ApplyTrigger(TriggerTime time, Champ champ, Game game, Action<List<ActionTaken>> callback)
    {
        yield return BoardMechanic.Instance.StartCoroutine(action.PerformAction(champ, game, callback));
    }
}
