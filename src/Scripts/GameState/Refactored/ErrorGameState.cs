/*
 * Entering this state only logs an error, and refreshing or leaving it does nothing.
 */
using System.Collections.Generic;

public class ErrorGameState : GameState {
    public ErrorGameState() : base() {}

    public override void OnEnter(Dictionary<string, object> _params) {
        BLLogger.LogError("Something is wrong you entered in Error State");
    }

    public override void OnRefresh() {
    }

    public override void OnExit() {
    }
}
