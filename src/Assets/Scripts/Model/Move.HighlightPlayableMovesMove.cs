/*
 * Carries a cap on how many words to show, while its JSON holds only an empty "Data" node.
 * Applying the move defers to game.ApplyMove on the BoardMechanic coroutine runner.
 */
using System.Collections;
using SimpleJSON;

/// A request by a player to highlight legal moves on the board.
public class HighlightPlayableMovesMove : Move {
  private int maxWordsShown;
  public HighlightPlayableMovesMove(int _powerNumber, Player _player, int _maxWordsShown) : base(_powerNumber, _player) {
    IsEndTurnMove = false;
    this.maxWordsShown = _maxWordsShown;
  }
  /// <summary>
  /// maxWordsShown is not stored in the JSON, so a move read back keeps the int default of 0 in
  /// MaxWordsShown.
  /// </summary>
  public HighlightPlayableMovesMove(JSONObject obj, Game _game) : base(obj, _game) {
    IsEndTurnMove = false;
    JSONObject data = obj["Data"].AsObject;
  }
  
  public override IEnumerator Apply(Game game) {
    yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
  }

  public int MaxWordsShown { get { return this.maxWordsShown; } }

  public static string TypeCode { get { return "HM"; } }
  public override string GetTypeCode() { return TypeCode; }
  public static Move Make(JSONObject obj, Game _game) { return new HighlightPlayableMovesMove(obj, _game); }
    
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
