/*
 * Switches the app between a fixed set of game states, with one instance per GameStates value
 * created up front and then reused. StartGame enters Login. ChangeState exits the current state,
 * then enters the next one with optional parameters.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateMachine
{
    #region Fields

    Dictionary<GameStates, GameState> gameStates;
    GameStates currentState;

    #endregion

    #region Constructors

    public StateMachine()
    {
        gameStates = new Dictionary<GameStates, GameState>();
        gameStates.Add(GameStates.ErrorState, new ErrorGameState());
        gameStates.Add(GameStates.Login, new LoginGameState());
        gameStates.Add(GameStates.DownloadGames, new GamesDownloadState());
        gameStates.Add(GameStates.Menu, new MenuGameState());
        gameStates.Add(GameStates.InGame, new InGameState());
    }

    #endregion

    #region Methods

    public void StartGame()
    {
        this.currentState = GameStates.Login;
        this.gameStates[this.currentState].OnEnter(null);
    }

    /// <summary>
    /// currentState is updated only after OnEnter, so any code run inside the next state's OnEnter
    /// still sees the old state as current.
    /// </summary>
    public void ChangeState(GameStates _nextState, Dictionary<string, object> _params = null)
    {
        this.gameStates[this.currentState].OnExit();
        this.gameStates[_nextState].OnEnter(_params);
        this.currentState = _nextState;
    }

    public void RefreshCurrentState()
    {
        this.gameStates[this.currentState].OnRefresh();
    }

    /// <summary>
    /// Gives the state object only while it is the active state, and null otherwise.
    /// </summary>
    public GameState GetCurrentState(GameStates state)
    {
        return this.currentState == state ? this.gameStates[state] : null;
    }

    #endregion
}
