/*
 * Parses a game's summary JSON into two player records, the turn, the result, timestamps and an
 * optional queued move. From these it derives who is local, who is remote and who is on turn, how
 * stale the game is in seconds, and a state for list display. ComputeGameSummaryState works
 * through campaign mode, whether the remote user's summary is known, game-over and matchmaking
 * cases. MainPageListStateForGameSummaryState maps that result to a list state, and the two
 * properties cache both values. SimulateQueuedMove and TrySimulateAutoResignOpponent change the
 * turn, the score or the result locally, then reset both caches so the next read recomputes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using Facebook.Unity;
using Firebase.Auth;

public class GameSummary
{
    GameStartMode gameStartMode = GameStartMode.Unknown;
    string gameId;
    PlayerSummary player1;
    PlayerSummary player2;
    int currentTurn;
    bool isPassAndPlay;
    long timestamp;
    string lastPlayedWord;
    long creationTimestamp;
    bool wasTimeout;

    public GameSummary(JSONObject obj, string localUserId)
    {
        gameId = (string)obj["GameId"];

        player1 = new PlayerSummary(obj["P1"].AsObject, localUserId);
        player2 = new PlayerSummary(obj["P2"].AsObject, localUserId);

        currentTurn = obj["Turn"].AsInt;
        winLossStatus = (string)obj["WinLossStatus"];
        lastPlayedWord = (string)obj["LastPlayedWord"];

        // the extra flag save people from having to go compare user names
        isPassAndPlay = player1.UserId == player2.UserId;

        timestamp = (long)obj["Timestamp"].AsDouble;
        // A creation time that is still the literal placeholder string is replaced with the
        // current client time in milliseconds. This keeps staleness math from reading a
        // non-number.
        if (obj["CreationTimestamp"] == "ServerValue.Timestamp")
        {
            creationTimestamp = Epoch.CurrentMillsecond();
        }
        else
        {
            creationTimestamp = (long)obj["CreationTimestamp"].AsDouble;
        }

        gameStartMode = GameStartMode.Unknown;
        wasTimeout = false;

        if (obj["WasTimeout"] != null)
        {
            wasTimeout = obj["WasTimeout"].AsBool;
        }

        // A GameStartMode string that does not parse is logged, and the mode stays Unknown instead
        // of failing construction.
        try
        {
            if (obj["GameStartMode"] != null)
            {
                gameStartMode = ((string)obj["GameStartMode"]).ToEnum<GameStartMode>();
            }
        }
        catch (ArgumentException ex)
        {
            BLLogger.LogError("Invalid Game Mode:" + (string)obj["GameStartMode"]);
        }

        // Queued Move
        if (obj["QueuedMove"] != null)
        {
            // The nested form carries a timestamp, points and a rejection flag. The older flat
            // form below carries only a timestamp, so points and rejection keep their defaults of
            // 0 and false.
            QueuedMoveTimestamp = (long)obj["QueuedMove"]["TS"].AsDouble;
            QueuedMovePoints = obj["QueuedMove"]["Points"];
            QueuedMoveRejection = obj["QueuedMove"]["Rejection"];
            HasQueuedMove = true;
        }
        else if (obj["QueuedMoveTimestamp"] != null)
        {
            QueuedMoveTimestamp = (long)obj["QueuedMoveTimestamp"].AsDouble;
            HasQueuedMove = true;
        }
        else
        {
            HasQueuedMove = false;
        }

        if(obj["TurnsPlayed"] != null) {
            turnsPlayed = obj["TurnsPlayed"];
        } else {
            turnsPlayed = 0;
        }
    }

    public int turnsPlayed { get; private set; }
    public string winLossStatus { get; private set; }

    public long QueuedMoveTimestamp { get; private set; }
    public int QueuedMovePoints { get; private set; }
    public bool QueuedMoveRejection { get; private set; }

    public bool HasQueuedMove { get; private set; }

    public string GameId
    {
        get
        {
            return gameId;
        }
    }

    public PlayerSummary LocalPlayer
    {
        get
        {
            // In pass-and-play, the local seat follows the turn: if the player on turn is local,
            // that player is returned. Otherwise the first local player is returned, or null when
            // neither player is local.
            if (isPassAndPlay && CurrentPlayer.IsLocalPlayer)
            {
                return CurrentPlayer;
            }
            else
            {
                return getPlayerNumber(1).IsLocalPlayer ? getPlayerNumber(1) : (getPlayerNumber(2).IsLocalPlayer ? getPlayerNumber(2) : null);
            }
        }
    }

    public PlayerSummary RemotePlayer
    {
        get
        {
            if (isPassAndPlay)
            {
                // In pass-and-play, the remote player is whoever is not on turn.
                return OtherPlayer;
            }
            else
            {
                return !getPlayerNumber(1).IsLocalPlayer ? getPlayerNumber(1) : (!getPlayerNumber(2).IsLocalPlayer ? getPlayerNumber(2) : null);
            }
        }
    }

    public PlayerSummary CurrentPlayer
    {
        get
        {
            return getPlayerNumber(currentTurn);
        }
    }

    public PlayerSummary OtherPlayer
    {
        get
        {
            // 3 - currentTurn maps turn 1 to player 2 and turn 2 to player 1.
            return getPlayerNumber(3 - currentTurn);
        }
    }

    public bool IsGameOver
    {
        get
        {
            // Any status other than the empty string counts as over, including null.
            return winLossStatus != string.Empty;
        }
    }

    public long Timestamp
    {
        get
        {
            return timestamp;
        }
    }

    public string LastPlayedWord
    {
        get
        {
            return lastPlayedWord == null ? string.Empty : lastPlayedWord;
        }
    }

    public GameStartMode GameStartMode
    {
        get
        {
            return gameStartMode;
        }
    }

    // return the seconds since last move in the most pessimistic way for this game (when this game was created or last move for either player)
    public int GetSecondsSinceLastMove()
    {
        // Server-Epoch
        long currentTime = (long)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;

        // create the least stale timestamp for this game
        var stalenessCandidates = new List<long>();

        stalenessCandidates.Add(creationTimestamp);

        // Timestamps of 100 or less are treated as unset and left out of the candidates.
        if (player1 != null && player1.LastMoveTimestamp > 100L)
        {
            stalenessCandidates.Add(player1.LastMoveTimestamp);
        }

        if (player2 != null && player2.LastMoveTimestamp > 100L)
        {
            stalenessCandidates.Add(player2.LastMoveTimestamp);
        }

        // convert back from milliseconds
        return (int)(currentTime - stalenessCandidates.Max() / 1000L);
    }

    public int GetSecondsSinceLastEndTurnMove(PlayerSummary player)
    {
        long lastMoveTimestampInMillis = player.LastMoveTimestamp;
        bool hasMadeMove = lastMoveTimestampInMillis > 0;
        // A player with no recorded move counts as 0 seconds, so they never exceed a non-negative
        // threshold.
        if (hasMadeMove)
        {
            return (int)((Epoch.CurrentMillsecond() - lastMoveTimestampInMillis)/1000L);
        }
        else
        {
            return 0;
        }
    }

    public void UpdateSkins()
    {
        // The skin is replaced only when the equipped skin for the player's champ differs from the
        // one already stored.
        if (this.player1.HasUser)
        {
            Skin skin = this.player1.User.GetEquippedSkin(this.player1.Champ);
            if (this.player1.Skin != skin)
            {
                this.player1.SetSkin(skin);
            }
        }

        if (this.player2.HasUser)
        {
            Skin skin = this.player2.User.GetEquippedSkin(this.player2.Champ);
            if (this.player2.Skin != skin)
            {
                this.player2.SetSkin(skin);
            }
        }
    }

    public PlayerSummary getPlayerNumber(int player_number)
    {
        // Any number other than 1 selects player2.
        return player_number == 1 ? player1 : player2;
    }

    public static int CompareTimestampsDesc(GameSummary lhs, GameSummary rhs)
    {
        // check nulls first
        if (lhs == null && rhs == null)
        {
            return 0;
        }

        if (lhs == null)
        {
            return 1;
        }

        if (rhs == null)
        {
            return -1;
        }

        // The negation puts games with more elapsed seconds first. For example, 100 s against 50 s
        // gives -1, so the 100 s game sorts ahead. Null entries sort last.
        return -(lhs.GetSecondsSinceLastMove().CompareTo(rhs.GetSecondsSinceLastMove()));
    }

    // if we know about this user, update their user name in this game (after they change it)
    public void UpdateLocalPlayerUserName(string _userName)
    {
        if (player1 != null && player1.IsLocalPlayer)
        {
            player1.Name = _userName;
        }
        if (player2 != null && player2.IsLocalPlayer)
        {
            player2.Name = _userName;
        }
    }

	public bool TrySimulateAutoResignOpponent()
	{
        // Only a live game waiting on the remote player can be resigned. Whether to resign is
        // judged by how long it has been since the local player's own last move.
        if (this.CurrentPlayer == this.RemotePlayer && !this.IsGameOver)
        {
            int autoResignThreshold = GameManager.Instance.designInformation.ResignStaleGameThresholdSeconds;
            if (this.GameStartMode == GameStartMode.SmartMatch) {
              autoResignThreshold = GameManager.Instance.designInformation.ResignStaleSmartmatchThresholdSeconds;
            }

            if (this.GetSecondsSinceLastEndTurnMove(this.LocalPlayer) > autoResignThreshold)
            {
                SimulateAutoResignOpponent();
                return true;
            }
        }

        return false;
	}

	private void SimulateAutoResignOpponent()
	{
        // The local player's id becomes the win status. Clearing both caches forces the displayed
        // state to be recomputed as an ended game.
        winLossStatus = this.LocalPlayer.UserId;
        wasTimeout = true;
        cachedGameSummaryState = GameSummaryState.UnknownGameState;
        cachedMainPageListState = MainPageListState.UnknownListState;
	}

    private GameSummaryState cachedGameSummaryState = GameSummaryState.UnknownGameState;
    public GameSummaryState GameSummaryState
    {
        get
        {
            // NoUserSummary is also recomputed on each read, so a remote user summary that arrives
            // later is picked up.
            if (this.cachedGameSummaryState == GameSummaryState.UnknownGameState || this.cachedGameSummaryState == GameSummaryState.NoUserSummary)
            {
                this.cachedGameSummaryState = this.ComputeGameSummaryState();
            }

            return this.cachedGameSummaryState;
        }
    }

    private MainPageListState cachedMainPageListState = MainPageListState.UnknownListState;
    public MainPageListState MainPageListState
    {
        get
        {
            // Waiting is also recomputed on each read. Waiting comes from TheirMoveUnseen or
            // NoUserSummary, and both can change.
            if (this.cachedMainPageListState == MainPageListState.UnknownListState || this.cachedMainPageListState == MainPageListState.Waiting)
            {
                this.cachedMainPageListState = this.ComputeMainPageListState();
            }

            return this.cachedMainPageListState;
        }
    }

    public MainPageListState ComputeMainPageListState()
    {
        // This reads through the cached GameSummaryState property, so it can also refresh that
        // cache.
        return GameSummary.MainPageListStateForGameSummaryState(this.GameSummaryState);
    }

    public GameSummaryState ComputeGameSummaryState()
    {
        if (this.gameStartMode == GameStartMode.Campaign)
        {
            // A campaign stays active until it has a status and the local player has seen the end
            // of the game.
            if (string.IsNullOrEmpty(this.winLossStatus) || !this.LocalPlayer.IsEOGSeen)
            {
                return GameSummaryState.ActiveCampaign;
            }
            else
            {
                return GameSummaryState.FinishedCampaign;
            }
        }

        var remoteUserId = this.RemotePlayer.UserId;
        var userSummaryForRemotePlayer = GameManager.Instance.userData.GetUserSummary(remoteUserId);
        bool userSummaryUnknown = userSummaryForRemotePlayer == null;
        if (userSummaryUnknown)
        {
            return GameSummaryState.NoUserSummary;
        }
        else
        {
            if (IsGameOver)
            {
                var remotePlayerChampIsKnown = this.RemotePlayer.Champ != ChampManager.Instance.UnknownChamp;
                if (remotePlayerChampIsKnown)
                {
                    var localPlayerChampIsUnknown = this.LocalPlayer.Champ == ChampManager.Instance.UnknownChamp;
                    if (localPlayerChampIsUnknown)
                    {
                        // started a game on the "code" entry of the smartmatch page, appears as oppenent vs empty game
                        if (this.RemotePlayer == this.player1 && this.winLossStatus == "Rejected")
                        {
                            return GameSummaryState.Rejected; // "as if" started on their page
                        }
                        else
                        {
                            return GameSummaryState.EndedNeverEverSeen;
                        }
                    }
                    else
                    {
                        if (this.LocalPlayer.IsEOGSeen)
                        {
                            return GameSummaryState.EndedSeen;
                        }
                        else
                        {
                            return GameSummaryState.EndedUnseen;
                        }
                    }
                }
                else
                {
                    // IsGameOver AND !RemotePlayerChampIsKnown
                    if (this.RemotePlayer == this.player2 && this.winLossStatus == "Rejected")
                    {
                        if (this.LocalPlayer.IsEOGSeen)
                        {
                            return GameSummaryState.TheyRejected;
                        }
                        else
                        {
                            return GameSummaryState.TheyRejectedUnseen;
                        }
                    }
                    else
                    {
                        if (this.LocalPlayer.IsEOGSeen)
                        {
                            return GameSummaryState.EndedSeen;
                        }
                        else
                        {
                            return GameSummaryState.EndedUnseen;
                        }
                    }
                }
            }
            else
            {
                // A remote id equal to the matchmaking placeholder means no real opponent has been
                // assigned yet.
                bool pendingSmartmatchGame = this.RemotePlayer.UserId == WordsUser.MatchMakingPlaceholderUserId;
                if (pendingSmartmatchGame)
                {
                    // is it your move?
                    if (this.CurrentPlayer == this.RemotePlayer)
                    {
                        return GameSummaryState.PendingMatchmaking;
                    }
                    else
                    {
                        return GameSummaryState.PendingMatchmakingPendingYourMove;
                    }
                }
                else
                {
                    if (this.CurrentPlayer == this.LocalPlayer)
                    {
                        return GameSummaryState.YourMove;
                    }
                    else
                    {
                        var localPlayerChampIsUnknown = this.LocalPlayer.Champ != ChampManager.Instance.UnknownChamp;
                        // A local player with a known champ yields TheirMove. A local player whose
                        // champ is UnknownChamp yields TheirMoveUnseen.
                        if (localPlayerChampIsUnknown)
                        {
                            return GameSummaryState.TheirMove;
                        }
                        else
                        {
                            return GameSummaryState.TheirMoveUnseen;
                        }
                    }
                }
            }
        }
    }

    private static Dictionary<GameSummaryState, MainPageListState> displayMapping = null;

    public static MainPageListState MainPageListStateForGameSummaryState(GameSummaryState state)
    {
        // The table is built once, on first use, and shared by all instances. Every state returned
        // by ComputeGameSummaryState has an entry. A state with no entry makes the indexer throw
        // KeyNotFoundException.
        if (GameSummary.displayMapping == null)
        {
            GameSummary.displayMapping = new Dictionary<GameSummaryState, MainPageListState>();

            GameSummary.displayMapping[GameSummaryState.EndedUnseen] = MainPageListState.SeeWhoWon;
            GameSummary.displayMapping[GameSummaryState.TheyRejectedUnseen] = MainPageListState.SeeWhoWon;

            GameSummary.displayMapping[GameSummaryState.YourMove] = MainPageListState.YourMove;
            GameSummary.displayMapping[GameSummaryState.PendingMatchmakingPendingYourMove] = MainPageListState.YourMove;

            GameSummary.displayMapping[GameSummaryState.TheirMove] = MainPageListState.TheirMove;

            GameSummary.displayMapping[GameSummaryState.PendingMatchmaking] = MainPageListState.PendingSmartmatch;

            GameSummary.displayMapping[GameSummaryState.EndedSeen] = MainPageListState.EndedGames;

            GameSummary.displayMapping[GameSummaryState.Rejected] = MainPageListState.EndedGames;
            GameSummary.displayMapping[GameSummaryState.TheyRejected] = MainPageListState.EndedGames;

            GameSummary.displayMapping[GameSummaryState.TheirMoveUnseen] = MainPageListState.Waiting;
            GameSummary.displayMapping[GameSummaryState.NoUserSummary] = MainPageListState.Waiting;

            GameSummary.displayMapping[GameSummaryState.EndedNeverEverSeen] = MainPageListState.BlackHole;

            GameSummary.displayMapping[GameSummaryState.ActiveCampaign] = MainPageListState.Campaign;
            GameSummary.displayMapping[GameSummaryState.FinishedCampaign] = MainPageListState.BlackHole;

            GameSummary.displayMapping[GameSummaryState.UnknownGameState] = MainPageListState.Error;
        }

        return GameSummary.displayMapping[state];
    }

    public bool SimulateQueuedMove(bool suppressToast)
    {
        bool appliedMove = false;
        if (HasQueuedMove)
        {
            // A rejected queued move only sets the result. An accepted move adds its points to the
            // player on turn and then passes the turn.
            if (QueuedMoveRejection)
            {
                winLossStatus = "Rejected";
            }
            else
            {
                CurrentPlayer.Score += QueuedMovePoints;
                currentTurn = 3 - currentTurn;

                if (!suppressToast)
                {
                    // The message id combines the game id and the summary timestamp.
                    string messageId = gameId + "_" + timestamp;
                    GameManager.Instance.userData.User.ChatManager.NewMoveCallback(messageId, this.gameId, this.RemotePlayer.Name);
                }
            }

            cachedGameSummaryState = GameSummaryState.UnknownGameState;
            cachedMainPageListState = MainPageListState.UnknownListState;

            // Clearing the flag makes a second call return false without applying the move again.
            HasQueuedMove = false;
            appliedMove = true;
        }

        return appliedMove;
    }
}
