/*
 * Holds public Action delegate fields that serve as a shared event hub. They cover loading steps,
 * login and data downloads, gameplay actions on tiles, turns and words, champion powers, and UI
 * changes. A publisher invokes a field and subscribers attach handlers with +=. These are plain
 * fields, not events, so any code holding the instance can also reassign or invoke them. Every
 * field starts null, so invoking one that has no subscribers throws unless the caller checks for
 * null first.
 */
using System;
using System.Collections.Generic;

public class EventManager
{
    public Action OnAnonymousAccountCreatedLoadStep;
    public Action OnAnonymousAccountLoadedLoadStep;
    public Action<LoginSuccessResponseData> OnLoginScucess;
    public Action OnConfigDownloadedLoadStep;
    public Action OnConfigAppliedLoadStep;
    public Action<SimpleJSON.JSONObject> OnDownloadUserGames;
    public Action<SimpleJSON.JSONObject> OnDownloadUserDetailsSuccess;
    public Action GameSummariesReady;
    public Action OnInitialGamesListReadyLoadStep;
    
    /// <summary>
    /// Each field is a multicast delegate, so its handlers run in subscription order. An exception
    /// thrown by one handler stops the remaining handlers from running.
    /// </summary>
    public Action<WordsUser, GameStartMode> OnLobbyPlayerChecked;
    public Action<string>                   OnGameStarted;
    public Action<LocalGame>                OnEnterGame;
    public Action<Game>                     OnGameChanged;
    public Action<string>                   OnExitGame;
    public Action                           OnTurnEnded;
    public Action<LetterTile>               OnBoardLetterTilePressed;
    public Action                           OnUndoTurn;
    public Action<BoardTile>                OnTileOccupied;
    public Action<BoardTile>                OnTileUnoccupied;
    public Action<List<BoardWord>>          OnDictionaryCheck;
    public Action<List<BoardWord>>          OnScoreCheck;
    public Action                           RefreshCurrentGames;
    public Action<TurnData>                 OnTurnAdded;
    public Action<LetterTile>               OnRevertLetterTileToRack;
    public Action<UIRackTile>               OnRevertUIRackTileToRack;
    public Action<UIRackTile>               OnRackTilePressed;
    public Action<UIRackTile> OnRackTileDropped;
    public Action<LetterTile>               OnBlankLetterDropped;
    public Action<LetterTile>               OnBlankLetterSelected;
    public Action<Player, int>              OnWordPlayed;
    public Action<LetterTile>               OnBlankPopupCanceled;
    public Action OnNotificationOpened;
    /// <summary>
    /// Handlers receive a string alongside a JSON object payload, so subscribers have to interpret
    /// the JSON themselves.
    /// </summary>
    public Action<string, SimpleJSON.JSONObject> OnObjectiveEvent;
    public Action<ChampPower> OnPowerActivated;
    public Action             OnPowerCompleted;
    public Action<PowerStepBase> OnNextPowerStep;
    public Action<PowerStepBase> OnPreviousPowerStep;
    public Action<PowerStepBase,int> OnJumpToPowerStep;
    public Action                    OnScreenResolutionChange;
    public Action                        OnLevelupClosed;
    public Action<Move>                  OnMoveSubmitAnimComplete;
    public Action<int>                   OnCampaignNodeUnlocked;
}
