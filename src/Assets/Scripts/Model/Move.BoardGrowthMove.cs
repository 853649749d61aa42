/*
 * Sets one or more board squares to a new special tile type, holding each change as a row, column
 * and type entry. A move is built from a ready list, from a single square, or from a JSON object
 * whose "Data" node holds either one Row/Column/NewType entry or a "Growths" array. Serialization
 * always writes the array form, so a single-square move read in is written back out as a
 * one-element array. Applying the move hands it to the game's ApplyMove coroutine, started on
 * BoardMechanic.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// BoardMove which changes the type of a tile specified by a row and column.
/// Used for fertilizer which can affect multiple plays, and seal and destroy moves.
public class BoardGrowthMove : Move {
  private List<BoardGrowthInfo> growths;

  public BoardGrowthMove(int _powerNumber, List<BoardGrowthInfo> _growths, Player _player) : base(_powerNumber, _player) {
    IsEndTurnMove = false;
    growths = _growths;
  }
  
  public BoardGrowthMove(int _powerNumber, int _row, int _column, SpecialBoardTileType _newType, Player _player) : base(_powerNumber, _player) {
    IsEndTurnMove = false;
    growths = new List<BoardGrowthInfo>();
    growths.Add(new BoardGrowthInfo(_row, _column, _newType));
  }
  
  /// <summary>
  /// Both branches build a fresh list: a "Row" key selects the single-entry form, and otherwise
  /// "Growths" is read as an array.
  /// </summary>
  public BoardGrowthMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    JSONObject data = obj["Data"].AsObject;
    // first check for old growth move format
    if (data["Row"] != null) {
      growths = new List<BoardGrowthInfo>();
      growths.Add(new BoardGrowthInfo((int)data["Row"], (int)data["Column"], Game.StringToSpecialBoardTileType((string)data["NewType"])));
    } else {
      growths = new List<BoardGrowthInfo>();
      JSONArray growthsArray = data["Growths"].AsArray;
      foreach (JSONNode node in growthsArray) {
        growths.Add(new BoardGrowthInfo(node.AsObject));
      }
    }
  }
  
  /// <summary>
  /// The caller's yield finishes only after the game's ApplyMove coroutine, started on the
  /// BoardMechanic instance, has finished with this move.
  /// </summary>
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public List<BoardGrowthInfo> Growths { get { return growths; } }

  public static string TypeCode { get { return "BG"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new BoardGrowthMove(obj, _game); }
  
  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      JSONObject data = new JSONObject();
      JSONArray growthsArray = new JSONArray();
      foreach (BoardGrowthInfo bgi in growths) {
        growthsArray.Add(bgi.AsJSONObject);
      }
      data["Growths"] = growthsArray;
      json["Data"] = data;
      return json;
    }
  }
}

/// Summarizes a single board growth row, column, and new tile type combo.
public class BoardGrowthInfo {
  public int row;
  public int column;
  public SpecialBoardTileType type;

  /// <summary>
  /// The JSON uses the short keys R, C and T, and the type travels as a string through Game's
  /// tile-type conversions, matching AsJSONObject below.
  /// </summary>
  public BoardGrowthInfo(JSONObject obj) {
    row = (int)obj["R"];
    column = (int)obj["C"];
    type = Game.StringToSpecialBoardTileType((string)obj["T"]);
  }
  
  public BoardGrowthInfo(int _row, int _column, SpecialBoardTileType _type) {
    row = _row;
    column = _column;
    type = _type;
  }

  public JSONObject AsJSONObject {
    get {
      JSONObject obj = new JSONObject();
      obj["R"] = row;
      obj["C"] = column;
      obj["T"] = Game.SpecialBoardTileTypeToString(type);
      return obj;
    }
  }
}
