/*
 * Carries a tileTypes string that is stored under "Data" as "TileTypes" and read back by the JSON
 * constructor, so the string survives a round trip unchanged. Applying the move defers to
 * game.ApplyMove, started as a coroutine on the BoardMechanic instance.
 */
using System.Collections;
using SimpleJSON;

/// A request by a player to highlight tiles of specified type in their rack
public class HighlightPlayableTilesMove : Move {
  private string tileTypes;
  public HighlightPlayableTilesMove(int _powerNumber, string _tileTypes, Player _player) : base(_powerNumber, _player) {
    tileTypes = _tileTypes;
    IsEndTurnMove = false;
  }
  public HighlightPlayableTilesMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    JSONObject data = obj["Data"].AsObject;
    // This key name must match the one AsJSONObject writes below.
    tileTypes = (string)data["TileTypes"];
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public string TileTypes { get { return tileTypes; } }

  public static string TypeCode { get { return "HT"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new HighlightPlayableTilesMove(obj, _game); }

  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      JSONObject data = new JSONObject();
      json["Data"] = data;
      data["TileTypes"] = tileTypes;
      return json;
    }
  }
}
