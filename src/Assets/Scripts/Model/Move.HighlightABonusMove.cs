/*
 * Holds a list of coordinate pairs, serialized as "Coords", an array of two-element arrays.
 * "Coords" sits at the top level of the move JSON beside an empty "Data" node, not inside it, and
 * the JSON constructor reads it from the same place.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// A request by a player to highlight a specific other bonus tile with extra points
/// and extra time
public class HighlightABonusMove : Move {

  private List<System.Tuple<int, int>> coords;

  /// <summary>
  /// The list reference is stored as given, so later changes to the caller's list show up in
  /// Coordinates.
  /// </summary>
  public HighlightABonusMove(int _powerNumber, List<System.Tuple<int, int>> _coords, Player _player) : base(_powerNumber, _player) {
    IsEndTurnMove = false;
    coords = _coords;
  }
  public HighlightABonusMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    JSONObject data = obj["Data"].AsObject;
    coords = new List<System.Tuple<int, int>>();
    // Each element's index 0 becomes Item1 and index 1 becomes Item2; for example [[3,4],[5,6]]
    // gives the tuples (3,4) and (5,6).
    JSONArray bonusArray = obj["Coords"].AsArray;
    foreach (JSONArray bonusNode in bonusArray) {
      coords.Add(new System.Tuple<int, int>((int)bonusNode[0], (int)bonusNode[1]));
    }
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public List<System.Tuple<int, int>> Coordinates { get { return coords; } }

  public static string TypeCode { get { return "HB"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new HighlightABonusMove(obj, _game); }
  
  /// Serialize the move to a JSON object.
  public override JSONObject AsJSONObject {
    get {
      JSONObject json = getBaseJson();
      JSONObject data = new JSONObject();
      json["Data"] = data;
      JSONArray bonusArray = new JSONArray();
      foreach (System.Tuple<int, int> bonusCoordinate in coords) {
        JSONArray b = new JSONArray();
        b.Add(bonusCoordinate.Item1);
        b.Add(bonusCoordinate.Item2);
        bonusArray.Add(b);
      }
      json["Coords"] = bonusArray;
      return json;
    }
  }
}
