using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// A request by a player to have their points double their next valid play,
/// or triple when Fulfilled.
public class DoubleNextWordMove : Move {

  private float multiplier;

  public DoubleNextWordMove(int _powerNumber, Player _player) : base(_powerNumber, _player) {
    multiplier = 2f;
  }
  
  public DoubleNextWordMove(int _powerNumber, float _multiplier, Player _player) : base(_powerNumber, _player) {
    multiplier = _multiplier;
  }
  
  public DoubleNextWordMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    if (obj["M"] == null) {
      multiplier = 2f;
    } else {
      multiplier = (float)obj["M"];
    }
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public float Multiplier { get { return multiplier; } }

  public static string TypeCode { get { return "X2"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new DoubleNextWordMove(obj, _game); }
  
  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      // no need for a data node
      json["M"] = multiplier;
      return json;
    }
  }
}
