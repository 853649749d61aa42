using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;

/// This class holds meta information about a game, i.e. who is playing, game id
/// number, and statistics, used for match-making between opponents seeking an
/// opponent or seeking a human opponent.
public class MatchMakingGame {
  public string gameId;
  public string userId;
  public long creationDate;
  // A dictionary of user statistics, used when the bot searches for a game.
  // The string keys are names of statistics and the floats are the values.
  public Dictionary<string, float> statistics;
  public string userName;
  public string profileUrl;
  public string profileCacheKey;
  private float _rank; // A random number used for random sorting of games.

  /// Constructs a bot game with the current GameManager state.
  public MatchMakingGame(Game game) {
    creationDate = Epoch.Current();
    gameId = game.GameId;
    userId = game.LocalPlayer.UserId;
    userName = game.LocalPlayer.User.UserName;
    if (!string.IsNullOrEmpty(game.LocalPlayer.User.ProfileURL)) {
      profileUrl = game.LocalPlayer.User.ProfileURL;
      profileCacheKey = game.LocalPlayer.User.ProfileCacheKey;
    }
    statistics = ComputeStatistics(game.LocalPlayer.User);
    _rank = UnityEngine.Random.Range(0f, 1000f); // Randomize bot preference
  }

  /// Constructs a game with the given id and JSON object.
  public MatchMakingGame(string _gameId, JSONObject obj) {
    creationDate = (long)obj["Timestamp"].AsDouble;
    userId = obj["UserId"];
    userName = obj["UserName"];
    if (obj["ProfileURL"] != null) {
      profileUrl = obj["ProfileURL"];
      profileCacheKey = obj["ProfileCacheKey"];
    }
    statistics = new Dictionary<string, float>();
    JSONObject stats = obj["Statistics"].AsObject;
    foreach (KeyValuePair<string, JSONNode> kvp in stats) {
       statistics[kvp.Key] = kvp.Value.AsFloat;
    }
    _rank = UnityEngine.Random.Range(0f, 1000f); // Randomize bot preference
    gameId = _gameId;
  }
  
  /// Serialize the game to a JSON object.
  public JSONObject AsJSONObject {
    get {
      JSONObject json = new JSONObject();
      json["UserId"] = userId;
      json["UserName"] = userName;
      if (!string.IsNullOrEmpty(profileUrl)) {
        json["ProfileURL"] = profileUrl;
        json["ProfileCacheKey"] = profileCacheKey;
      }
      JSONObject statisticsObject = new JSONObject();
      foreach (KeyValuePair<string, float> kvp in statistics) {
        statisticsObject[kvp.Key] = kvp.Value;
      }
      json["Statistics"] = statisticsObject;
      return json;
    }
  }

  /// Returns whether the given user is a valid opponent for the local user
  /// which is not this bot and we do not already have a game over with.
  public bool isViable(User user) {
    if (GameManager.Instance.userData.HasActiveGameAgainst(this.userId)) {
      return false;
    }
    return this.userId != user.UserId;
  }

  /// The rank for the game.
  public float rank(User user) {
    return this._rank;
  }
   
  /// Returns a dictionary containing statistics for the given user used for
  /// computing a similarity score between two users, used to find the most
  /// similar game to a user when match-making.
  public Dictionary<string, float> ComputeStatistics(User user) {
    return new Dictionary<string, float>() {
      { "test", 1.05f },
    };
  }
}
