using System.Collections.Generic;
using SimpleJSON;

public class AnimQueue
{
    private List<AnimAction> actions;

    public AnimQueue()
    {
        actions = new List<AnimAction>();
    }
    public AnimQueue(JSONObject obj, Game game, Player player)
    {
        actions = new List<AnimAction>();
        foreach (JSONNode raw in obj["Actions"].AsArray)
        {
            actions.Add(AnimAction.getAnimAction(raw.AsObject, game, player));
        }
    }

    public JSONObject AsJSONObject
    {
        get
        {
            JSONObject gameJSON = new JSONObject();

            var actionsArr = new JSONArray();
            foreach (var action in actions)
            {
                actionsArr.Add(action.AsJSONObject);
            }
            gameJSON["Actions"] = actionsArr;

            return gameJSON;
        }
    }

    // Add a new Action to the queue.  Note: this is used by the local user 
    // always adding actions and by the remote user adding actions that happend while they
    // were away from the game.
    public void AddAction(AnimAction action)
    {
        actions.Add(action);
    }

    public void MarkSeen(AnimAction action)
    {
        action.Seen = true;
    }

    public AnimAction GetNextUnseenAction()
    {
        foreach (var action in actions)
        {
            if (!action.Seen)
            {
                return action;
            }
        }
        return null;
    }

    public List<AnimAction> GetAllUnseenActions()
    {
        List<AnimAction> unseenActions = new List<AnimAction>();
        foreach (var action in actions)
        {
            if (!action.Seen)
            {
                unseenActions.Add(action);
            }
        }
        return unseenActions;
    }

    /// <summary>
    /// Replaces this animqueue with the other animqueue, but makes sure to keep the
    /// instance variables that have references to this Player's code in familiar terms
    /// i.e. Player object and Game object can't be forgotten for the duration of the queue
    /// even if the function didnt originate from Player.cs
    /// </summary>
    public void ReplaceWith(AnimQueue otherQueue) {

        int iter = 0;
        Game game = null;
        if (actions.Count > 0)
        {
            game = actions[0].Game;
        }

        for (; iter < actions.Count; iter++)
        {
            if (iter < otherQueue.actions.Count )
            {
                otherQueue.actions[iter].SetNewGame(game);
                actions[iter] = otherQueue.actions[iter];
            }
            else
            {
                break;
            }
        }
    }
}
