/*
 * Targets one board square with an optional destination tile type, and hasDestinationType records
 * whether a type was given. The JSON stores row and column under "Data" and writes "Type" only
 * when the flag is set. Reading sets the flag from whether "Type" exists, so a round trip keeps
 * both the with-type and the without-type state. Applying the move defers to game.ApplyMove on the
 * BoardMechanic coroutine runner.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;

/// A request by a player to turns a plus tile into a double/triple tile, or if one already
/// exists at the target square, convert it to the other
public class DoubleTripleMove : Move {

  private int row;
  private int column;
  private bool hasDestinationType;
  private SpecialBoardTileType destinationType;

  public DoubleTripleMove(int _powerNumber, int _row, int _column, Player _player, bool _hasDestinationType, SpecialBoardTileType _destinationType) : base(_powerNumber, _player) {
    IsEndTurnMove = false;
    row = _row;
    column = _column;
    destinationType = _destinationType;
    hasDestinationType = _hasDestinationType;
  }
  
  public DoubleTripleMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    JSONObject data = obj["Data"].AsObject;
    row = (int)data["Row"];
    column = (int)data["Column"];
    // When "Type" is absent, destinationType is not assigned and keeps the enum's default value,
    // so only HasDestinationType tells the two cases apart.
    hasDestinationType = data["Type"] != null;
    if (hasDestinationType) {
      destinationType = Game.StringToSpecialBoardTileType((string)data["Type"]);
    }
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public int Row { get { return row; } }

  public int Column { get { return column; } }

  public bool HasDestinationType { get { return hasDestinationType; } }

  public SpecialBoardTileType DestinationType { get { return destinationType; } }

  public static string TypeCode { get { return "DT"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new DoubleTripleMove(obj, _game); }
  
  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      JSONObject data = new JSONObject();
      data["Row"] = row;
      data["Column"] = column;
      if (hasDestinationType) {
        data["Type"] = Game.SpecialBoardTileTypeToString(destinationType);
      }
      json["Data"] = data;
      return json;
    }
  }
}
