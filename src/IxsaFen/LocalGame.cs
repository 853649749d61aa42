/*
 * Wraps a game's summary, its detail, or both. The game id is taken from the detail first and from
 * the summary otherwise.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

// local representation of a game summary and/or game detail (at least one must be defined)
public class LocalGame
{
    /// <summary>
    /// Holds the GameGuid of every detail this instance has accepted, so a detail with a repeated
    /// guid is turned away.
    /// </summary>
    HashSet<string> seenGameGuids;
    public int serialNumber;

    public LocalGame(string _userId, JSONObject _gameSummary, JSONObject _gameDetail)
    {
        seenGameGuids = new HashSet<string>();
        // Every instance takes the next value of a counter shared through
        // Game.SerialNumberCounter.
        serialNumber = Game.SerialNumberCounter++;
        gameSummary = new GameSummary(_gameSummary, _userId);
        gameDetail = new Game(_gameDetail);

        RecordGameGuid();
    }

    public LocalGame(GameSummary _summary)
    {
        seenGameGuids = new HashSet<string>();
        serialNumber = Game.SerialNumberCounter++;
        gameSummary = _summary;
    }

    public LocalGame(Game _gameDetail)
    {
        seenGameGuids = new HashSet<string>();
        serialNumber = Game.SerialNumberCounter++;
        gameDetail = _gameDetail;
        RecordGameGuid();
    }

    public string gameId
    {
        get
        {
            return gameDetail != null ? gameDetail.GameId : gameSummary != null ? gameSummary.GameId : null;
        }
    }

    // called to upgrade a wildcard game
    public void SetGameId(string _gameId)
    {
        // This requires gameDetail, because it is dereferenced without a null check.
        // SummaryJSONObject below has the same requirement.
        this.gameDetail.SetGameId(_gameId);
    }

    public GameSummary gameSummary { get; private set; }

    public Game gameDetail { get; private set; }

    public JSONObject SummaryJSONObject
    {
        get
        {
            return this.gameDetail.SummaryJSONObject;
        }
    }

    public void UpdateSkins()
    {
        if (this.gameDetail != null)
        {
            this.gameDetail.UpdateSkins();
        }

        if (this.gameSummary != null)
        {
            this.gameSummary.UpdateSkins();
        }
    }

    public void UpdateGameDetail(JSONObject _gameDetail)
    {
        // The accepted-or-rejected result of the overload is dropped here.
        var game = new Game(_gameDetail);
        this.UpdateGameDetail(game);
    }

    public bool UpdateGameDetail(Game game)
    {
        // If a detail's guid has already been seen, the detail is ignored and false is returned.
        // Otherwise it replaces the current detail and its guid is recorded.
        if (this.seenGameGuids.Contains(game.GameGuid))
        {
            return false;
        }

        gameDetail = game;
        this.RecordGameGuid();
        return true;
    }

    public void RecordGameGuid()
    {
        if (this.gameDetail != null)
        {
            this.seenGameGuids.Add(this.gameDetail.GameGuid);
        }
    }

    public void UpdateGameSummary(string _localUserId, JSONObject _gameSummary)
    {
        // The summary is rebuilt from scratch, so its cached display states start over and any
        // earlier local simulation is lost.
        gameSummary = new GameSummary(_gameSummary, _localUserId);
    }

    // if we know about this user, update their user name in this game (after they change it)
    public void UpdateLocalPlayerUserName(string _userName)
    {
		if (gameDetail != null)
		{
			gameDetail.UpdateLocalPlayerUserName(_userName);
		}
		if (gameSummary != null)
		{
			gameSummary.UpdateLocalPlayerUserName(_userName);
		}
    }
}
