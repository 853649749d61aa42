/*
 * Contract each game state implements: entry with a parameter dictionary, refresh, and exit.
 */
using System.Collections.Generic;

public abstract class GameState {
	public abstract void OnEnter(Dictionary<string, object> _params);
	public abstract void OnRefresh ();
	public abstract void OnExit();
}
