using System.Collections;
using SimpleJSON;

/// A request by a player to indicate hints for each possible tile. Sets tileCount to N
public class HintBestPlayMove : Move {
  public int tileCount;
  public HintBestPlayMove(int _powerNumber, Player _player, int _tileCount) : base(_powerNumber, _player) {
    IsEndTurnMove = false;
    tileCount = _tileCount;
  }
  public HintBestPlayMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    JSONObject data = obj["Data"].AsObject;
    tileCount = (int)data["TileCount"];
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public static string TypeCode { get { return "HBPM"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new HintBestPlayMove(obj, _game); }
    
  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      JSONObject data = new JSONObject();
      json["Data"] = data;
      data["TileCount"] = tileCount;
      return json;
    }
  }
}
