/*
 * Targets a single board square by row and column. The JSON keeps them under "Data" with the short
 * keys "R" and "C", which the JSON constructor reads back, and applying the move defers to
 * game.ApplyMove on the BoardMechanic coroutine runner.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;

/// A request by a player to result in destroying the board to that point, killing letters
public class MeteorMove : Move {

  private int row;
  private int column;

  public MeteorMove(int _powerNumber, int _row, int _column, Player _player) : base(_powerNumber, _player) {
    IsEndTurnMove = false;
    row = _row;
    column = _column;
  }
  
  public MeteorMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    JSONObject data = obj["Data"].AsObject;
    // Unlike the Row and Column keys used by other moves here, this move uses R and C, matching
    // its own AsJSONObject.
    row = (int)data["R"];
    column = (int)data["C"];
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public int Row { get { return row; } }

  public int Column { get { return column; } }

  public static string TypeCode { get { return "MT"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new MeteorMove(obj, _game); }
  
  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      JSONObject data = new JSONObject();
      json["Data"] = data;
      data["R"] = row;
      data["C"] = column;
     return json;
    }
  }
}
