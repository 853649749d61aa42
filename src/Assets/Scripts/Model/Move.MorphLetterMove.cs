/*
 * Records a board square together with the letter before and after the change, serialized under
 * "Data" as Row, Column, Old and New. Unlike the other moves here, the code-built constructor
 * marks the move as ending the turn.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;

/// A request by a player to turns a tile's letter into a different letter
public class MorphLetterMove : Move {

  private int row;
  private int column;
  private string oldLetter;
  private string newLetter;

  public MorphLetterMove(int _powerNumber, int _row, int _column, string _oldLetter, string _newLetter, Player _player) : base(_powerNumber, _player) {
    IsEndTurnMove = true;
    row = _row;
    column = _column;
    oldLetter = _oldLetter;
    newLetter = _newLetter;
  }
  
  /// <summary>
  /// This constructor does not assign IsEndTurnMove, so a move read from JSON keeps whatever value
  /// the base Move(obj, game) constructor leaves.
  /// </summary>
  public MorphLetterMove(JSONObject obj, Game _game) : base(obj, _game) {
    JSONObject data = obj["Data"].AsObject;
    row = (int)data["Row"];
    column = (int)data["Column"];
    oldLetter = (string)data["Old"];
    newLetter = (string)data["New"];
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public int Row { get { return row; } }

  public int Column { get { return column; } }

  public string OldLetter { get { return oldLetter; } }

  public string NewLetter { get { return newLetter; } }

  public static string TypeCode { get { return "ML"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new MorphLetterMove(obj, _game); }
  
  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      JSONObject data = new JSONObject();
      // The keys Old and New must match the ones the JSON constructor reads.
      data["Row"] = row;
      data["Column"] = column;
      data["Old"] = oldLetter;
      data["New"] = newLetter;
      json["Data"] = data;
      return json;
    }
  }
}
