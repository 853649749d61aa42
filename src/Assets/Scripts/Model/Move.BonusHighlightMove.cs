using System.Collections;
using SimpleJSON;

/// A request by a player to find their best word and highlight it on the board.
public class BonusHighlightMove : Move {
  public BonusHighlightMove(int _powerNumber, Player _player) : base(_powerNumber, _player) {
    IsEndTurnMove = false;
  }
  public BonusHighlightMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    JSONObject data = obj["Data"].AsObject;
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public static string TypeCode { get { return "BH"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new BonusHighlightMove(obj, _game); }
    
  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      JSONObject data = new JSONObject();
      json["Data"] = data;
      return json;
    }
  }
}
