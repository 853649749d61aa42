/*
 * Base type for every game move: it holds the fields all moves share, reads and writes them as
 * JSON under the keys "E", "P", "Type", "PN", "TS" and "Guid", and builds the right subclass from
 * JSON by its type code. Subclasses supply GetTypeCode, the Apply coroutine and AsJSONObject,
 * which starts from getBaseJson and adds its own fields. getMove builds its registry of Make
 * functions on the first call and then dispatches by the "Type" string.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;

public abstract class Move
{
	private bool isEndTurnMove;

	protected Player player;
	protected Game game;
	protected string guid;

	/// <summary>
	/// Maps a type code to the subclass Make function. It is filled once on the first getMove call,
	/// and a repeated code overwrites the earlier entry.
	/// </summary>
	private static Dictionary<string, Func<JSONObject, Game, Move>> constructors;

	/// <summary>
	/// Sentinel for a timestamp that has not been set. While moveTimestamp equals it, getBaseJson
	/// writes the literal "ServerValue.Timestamp" string instead of a number.
	/// </summary>
	public static long CurrentTimePlaceholder = 2000000000000;
	protected int powerNumber = -1;
	protected long moveTimestamp = CurrentTimePlaceholder;

	public abstract JSONObject AsJSONObject { get; }

	public bool IsEndTurnMove {
		get {
			return isEndTurnMove;
		}
		set {
			isEndTurnMove = value;
		}
	}

	public Game Game {
		get {
			return game;
		}
	}

	public Player Player {
		get {
			return player;
		}
	}

	public int PowerNumber {
		get {
			return powerNumber;
		}
	}

	public string Guid {
		get {
			return guid;
		}
	}

	/// <summary>
	/// Restores a move from JSON. _game must be non-null because the player is looked up through it
	/// by the "P" number.
	/// </summary>
	public Move (JSONObject obj, Game _game)
	{
		isEndTurnMove = obj ["E"].AsBool;
		powerNumber = obj ["PN"].AsInt;
		// A missing "TS" gives -1, which GetLastMoveTime returns and getBaseJson writes back as
		// "-1".
		if (null == obj ["TS"]) {
			moveTimestamp = -1;
		} else {
			double timestamp = obj ["TS"].AsDouble;
			// Values above 1e10 are kept as milliseconds and smaller ones are scaled from seconds.
			// For example, 1.5e9 becomes 1500000000000.
			if (timestamp > 1e10) {
				moveTimestamp = (long)timestamp;
			} else {
				moveTimestamp = (long)(timestamp * 1000);
			}
		}
		game = _game;
		int playerNumber = obj ["P"].AsInt;
		player = game.getPlayerNumber (playerNumber);
		// A missing "Guid" gets a fresh one, so parsing the same guid-less JSON twice yields two
		// different guids.
		if (null == obj ["Guid"]) {
			guid = System.Guid.NewGuid ().ToString ();
		} else {
			guid = (string)obj ["Guid"];
		}
	}

	/// <summary>
	/// Builds a move made locally; the game comes from the player. Only AI players stamp the
	/// current time, so a human player's move keeps the sentinel until it is serialized.
	/// </summary>
	public Move(int _powerNumber, Player _player) {
		player = _player;
		game = player.Game;
		powerNumber = _powerNumber;
		guid = System.Guid.NewGuid ().ToString ();
		if (_player.IsAI && moveTimestamp == CurrentTimePlaceholder) {
			moveTimestamp = Epoch.CurrentMillsecond ();
		}
	}

	public abstract string GetTypeCode ();

	private static void AddConstructor(string typeCode, Func<JSONObject,Game,Move> constructor) {
		constructors [typeCode] = constructor;
	}
	/// <summary>
	/// Creates the subclass named by the "Type" field, or throws UnknownMoveTypeException when no
	/// constructor is registered for that code.
	/// </summary>
	public static Move getMove (JSONObject obj, Game game)
	{
		if (null == constructors) {
			constructors = new Dictionary<string, Func<JSONObject, Game, Move>> ();
			AddConstructor (NormalMove.TypeCode, NormalMove.Make);
			AddConstructor (PassMove.TypeCode, PassMove.Make);
			AddConstructor (ResignGameMove.TypeCode, ResignGameMove.Make);
			AddConstructor (SwapTileMove.TypeCode, SwapTileMove.Make);
			AddConstructor (ThreeLetterHighlightMove.TypeCode, ThreeLetterHighlightMove.Make);
			AddConstructor (WordFinderMove.TypeCode, WordFinderMove.Make);
			AddConstructor (DoubleTripleMove.TypeCode, DoubleTripleMove.Make);
			AddConstructor (MorphLetterMove.TypeCode, MorphLetterMove.Make);
			AddConstructor (BestPlayMove.TypeCode, BestPlayMove.Make);
			AddConstructor (BoardGrowthMove.TypeCode, BoardGrowthMove.Make);
			AddConstructor (BonusHighlightMove.TypeCode, BonusHighlightMove.Make);
			AddConstructor (ShootForTheStarsMove.TypeCode, ShootForTheStarsMove.Make);
			AddConstructor (MeteorMove.TypeCode, MeteorMove.Make);
			AddConstructor (WildCardMove.TypeCode, WildCardMove.Make);
			AddConstructor (BoosterMove.TypeCode, BoosterMove.Make);
			AddConstructor (SquareBoostMove.TypeCode, SquareBoostMove.Make);
			AddConstructor (HighlightABonusMove.TypeCode, HighlightABonusMove.Make);
			AddConstructor (DoubleNextWordMove.TypeCode, DoubleNextWordMove.Make);
			AddConstructor (DowsingRodMove.TypeCode, DowsingRodMove.Make);
			AddConstructor (HighlightPlayableMovesMove.TypeCode, HighlightPlayableMovesMove.Make);
			AddConstructor (HighlightPlayableTilesMove.TypeCode, HighlightPlayableTilesMove.Make);
			AddConstructor (HintBestPlayMove.TypeCode, HintBestPlayMove.Make);
			AddConstructor (TrueSwapMove.TypeCode, TrueSwapMove.Make);
			AddConstructor (NTileDetectorHighlightMove.TypeCode, NTileDetectorHighlightMove.Make);
			AddConstructor (ThreePointSprinkleMove.TypeCode, ThreePointSprinkleMove.Make);
			AddConstructor (PassTurnForPointsMove.TypeCode, PassTurnForPointsMove.Make);
			AddConstructor (BestWordSlowRevealMove.TypeCode, BestWordSlowRevealMove.Make);
			AddConstructor (RejectMove.TypeCode, RejectMove.Make);
			AddConstructor (NullMove.TypeCode, NullMove.Make);
		}
		string m_Type = (string)obj ["Type"];
		if (!constructors.ContainsKey (m_Type)) {
			throw new UnknownMoveTypeException ("Unknown Move type: " + m_Type);
		}

		Move move = constructors [m_Type] (obj, game);

		return move;
	}

	public abstract IEnumerator Apply (Game game);

	/// <summary>
	/// Common JSON fields for every move type. Subclasses add their own keys to the returned
	/// object.
	/// </summary>
	public JSONObject getBaseJson ()
	{
		JSONObject jsonObj = new JSONObject ();
		jsonObj ["E"] = IsEndTurnMove;
		jsonObj ["P"] = player.PlayerNumber;
		jsonObj ["Type"] = GetTypeCode ();
		jsonObj ["PN"] = powerNumber;
		if (moveTimestamp == CurrentTimePlaceholder) {
			jsonObj ["TS"] = "ServerValue.Timestamp";
		} else {
			jsonObj ["TS"] = moveTimestamp.ToString ();
		}
		jsonObj ["Guid"] = guid;
		return jsonObj;
	}

	public long GetLastMoveTime() {
		return moveTimestamp;
	}
}
