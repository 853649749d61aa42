/*
 * Carries a rack index, a point value, a board position and a turn count, all serialized under
 * "Data". Moves built in code start with row and column at -1 until setRowAndColumn fills them in,
 * and turns is -1 unless a count is passed.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// A request by a player to replace a given tile in their rack.
public class BoosterMove : Move {
  private int rackIndex;
  private int row;
  private int column;
  private int turns;

  private int points;

  public BoosterMove(int _powerNumber, Player _player, int _points, int _rackIndex) : base(_powerNumber, _player) {
    row = -1;
    column = -1;
    rackIndex = _rackIndex;
    turns = -1;
    points = _points;
  }
  
  public BoosterMove(int _powerNumber, Player _player, int _points, int _rackIndex, int _turns) : base(_powerNumber, _player) {
    row = -1;
    column = -1;
    rackIndex = _rackIndex;
    turns = _turns;
    points = _points;
  }

  public BoosterMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    JSONObject data = obj["Data"].AsObject;
    row = (int)data["Row"];
    column = (int)data["Column"];
    rackIndex = (int)data["RackIndex"];
    // A missing "Points" key defaults to 1.
    points = data["Points"] != null ? data["Points"].AsInt : 1;

    // turns has been renamed to expires (which is a bool)
    if (data["Expires"] != null) {
      turns = data["Expires"].AsInt > 0 ? 2 : -1;
    } else {
      turns = data["Turns"].AsInt;
    }
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public int RackIndex { get { return rackIndex; } }

  public int Row { get { return row; } }

  public int Column { get { return column; } }

  public int Turns { get { return turns; } }

  public int Points { get { return points; } }

  public static string TypeCode { get { return "BW"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new BoosterMove(obj, _game); }
    
  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      JSONObject data = new JSONObject();
      json["Data"] = data;
      data["Row"] = row;
      data["Column"] = column;
      data["RackIndex"] = rackIndex;
      data["Turns"] = turns;

      data["Points"] = points;

      return json;
    }
  }

  /// <summary>
  /// Fills in the board position after construction, since both code constructors leave row and
  /// column at -1.
  /// </summary>
  public void setRowAndColumn(int _row, int _column) {
    this.row = _row;
    this.column = _column;
  }
}
