/*
 * A tile-placement move: a list of letters proposed for board squares, checked against the game's
 * played tiles and dictionary. Words are found by scanning outward from each placed letter over
 * both played and proposed letters. Each word is scored with square multipliers that apply only
 * where a new tile lands. getMoveSummary gathers words, score, status and per-word placement masks
 * for callers. The score is computed once in the player constructor and is read from "S" when the
 * move comes from JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using UnityEngine;

public class NormalMove : Move
{
	/// <summary>
	/// Proposed letters in the order given. The player constructor keeps the caller's list itself
	/// rather than a copy.
	/// </summary>
	private List<ProposedLetter> turnData;
	private bool areAllLettersUsed;
	private int moveScore;

	/// <summary>
	/// Always ends the turn. All letters count as used when the placed count equals the rack's
	/// count. The score is fixed here, so later board changes do not update it.
	/// </summary>
	public NormalMove (Player _player, List<ProposedLetter> letters) : base (-1, _player)
	{
		turnData = letters;
		IsEndTurnMove = true;
		areAllLettersUsed = _player.Rack.Letters.Count == letters.Count;
		calculateScore ();
	}

	/// <summary>
	/// Restores letters, flag and score from JSON without recomputing anything. Each letter's
	/// rackIndex comes back as -1.
	/// </summary>
	public NormalMove(JSONObject obj, Game game) : base (obj, game)
	{
		turnData = new List<ProposedLetter>();
		JSONArray data = obj ["Data"].AsArray;

		foreach (JSONNode data2 in data) {
			turnData.Add (new ProposedLetter(data2.AsObject));
		}
		areAllLettersUsed =  obj ["AreAllLettersUsed"].AsBool;
		moveScore = obj ["S"].AsInt;
	}

	/// <summary>
	/// For AI players the rack tiles are moved first. The coroutine then waits for game.ApplyMove,
	/// run on BoardMechanic.
	/// </summary>
	public override IEnumerator Apply(Game game)
	{
		if (player.IsAI) {
			player.Rack.MoveTilesOnRack (this);
		}
		yield return BoardMechanic.Instance.StartCoroutine(game.ApplyMove(this));
	}

	public int getScore ()
	{
		return moveScore;
	}

	public static string TypeCode {
		get {
			return "N";
		}
	}

	public override string GetTypeCode ()
	{
		return TypeCode;
	}

	public static Move Make(JSONObject obj, Game game) {
		return new NormalMove(obj, game);
	}

	/// <summary>
	/// Returns null for an illegal move. A move whose head and foot share a row is built as
	/// horizontal, with the row and then the column span; otherwise it gets the column and the row
	/// span.
	/// </summary>
	public BoardWord BoardWord() {
		MoveSummary summary = getMoveSummary ();
		BoardWord board = null;
		if (summary.isLegalMove) {
			if (summary.headRow == summary.footRow) {
				board = new BoardWord (summary.primaryWord, true, 
					summary.headRow, summary.headColumn, summary.footColumn, summary.points);
			} else {
				board = new BoardWord (summary.primaryWord, false, 
					summary.headColumn, summary.headRow, summary.footRow, summary.points);
			}
		}
		return board;
	}

	/// <summary>
	/// Gives each placed letter's offset from the word head, adding the row and column offsets. For
	/// example, head column 3 and letters at columns 6 and 4 in that row give [1, 3].
	/// </summary>
	public List<int> PlayedIndexes() {
		List<int> ret = new List<int>();
		MoveSummary sum = getMoveSummary ();
		foreach (ProposedLetter proposedLetter in turnData) {
			ret.Add (proposedLetter.r - sum.headRow + proposedLetter.c - sum.headColumn);
		}
		ret.Sort ();
		return ret;
	}

	public override JSONObject AsJSONObject {
		get {
			JSONObject m_BaseJson = getBaseJson ();

			JSONArray m_Data = new JSONArray ();
			foreach (ProposedLetter letter in turnData) {
				m_Data.Add (letter.JSONObject);
			}
			m_BaseJson ["S"] = getScore ();
			m_BaseJson ["Data"] = m_Data;;
			m_BaseJson ["AreAllLettersUsed"] = areAllLettersUsed;
			return m_BaseJson;
		}
	}

	public List<ProposedLetter> getTurns ()
	{
		return turnData;
	}

	public int numberOfTilesPlaced ()
	{
		return turnData.Count;
	}

	public List<ProposedLetter> getPlacedLetters ()
	{
		return turnData;
	}

	/// <summary>
	/// A single letter returns the stored list itself. Otherwise it walks positions placeMin to
	/// placeMax and takes the first letter found at each one. Positions filled only by played tiles
	/// add nothing.
	/// </summary>
	public List<ProposedLetter> GetSortedLetters() {
		if (turnData.Count == 1) {
			return turnData;
		}
        PlacementSummary summary = getPlacementSummary();
		List<ProposedLetter> ret = new List<ProposedLetter>();
		for (int x = summary.placeMin; x <= summary.placeMax; x++) {
			foreach (ProposedLetter letter in turnData) {
				if (summary.isRow && letter.c != x) {
					continue;
				}
				if (!summary.isRow && letter.r != x) {
					continue;
				}
				ret.Add (letter);
				break;
			}
		}
		return ret;
	}

    public bool isLegalMove()
    {
	    return getMoveStatus() == MoveStatus.LegalMove;
	}

	/// <summary>
	/// Checks run in a fixed order and the first failure is returned. For example, a one-tile first
	/// move reports FirstMoveOneTile before its position is even checked.
	/// </summary>
	public MoveStatus getMoveStatus ()
	{
		bool isFirstMove = game.IsGridEmpty ();

		if (turnData.Count == 0) {
			return MoveStatus.NoTilesOnBoard;
		}
		if (isFirstMove && turnData.Count == 1) {
			return MoveStatus.FirstMoveOneTile;
		}
		if (!areAllProposedTilesEmpty ()) {
			return MoveStatus.InvalidPositions;
		}
        PlacementSummary placementSummary = getPlacementSummary();
		if (!placementSummary.isLinear) {
			return MoveStatus.TilesNotInLine;
		}
		if (areEmptySpacesinWord (placementSummary)) {
			return MoveStatus.SpaceBetweenTiles;
		}
		if (!areAllWordsInDictionary ()) {
			return MoveStatus.NotLegalWords;
		}
		// Covering the centre square or touching a played tile is enough. Failing both reports the
		// star rule on an empty grid and the adjacency rule otherwise.
		if (!isCenterSquareCovered () && !isAnyProposedPieceAdjactentToPlayedPiece ()) {
			if (isFirstMove) {
				return MoveStatus.FirstMoveNotCoveringStar;
			}
			return MoveStatus.NotAdjacentToPlayedTiles;
		}
		return MoveStatus.LegalMove;
	}

	/// <summary>
	/// False for no tiles, or for a single tile when the grid is empty.
	/// </summary>
	private bool areEnoughTilesPlaced (bool isFirstMove)
	{
		if (turnData.Count == 0 || (turnData.Count == 1 && isFirstMove)) {
			return false;
		}
		return true;
	}
	private bool areAllProposedTilesEmpty ()
	{
		foreach (ProposedLetter letter in turnData) {
            if (game.getPlayedTileAt(letter.r, letter.c) != null) {
				return false;
			}
		}
		return true;
	}

	private bool isCenterSquareCovered ()
	{
		foreach (ProposedLetter letter in turnData) {
            if (game.GetBoardSquareAt(letter.r, letter.c) == SpecialBoardTileType.CN) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only the four orthogonal neighbours are tested, and only against played tiles, so touching
	/// another proposed letter does not count.
	/// </summary>
	private bool isAnyProposedPieceAdjactentToPlayedPiece ()
	{
		foreach (ProposedLetter letter in turnData) {
            if (game.getPlayedTileAt(letter.r - 1, letter.c) != null) {
				return true;
			}
            if (game.getPlayedTileAt(letter.r + 1, letter.c) != null) {
				return true;
			}
            if (game.getPlayedTileAt(letter.r, letter.c - 1) != null) {
				return true;
			}
            if (game.getPlayedTileAt(letter.r, letter.c + 1) != null) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Needs at least one letter because it reads turnData[0]. A single tile counts as a row with
	/// placeMin equal to placeMax. For example, (7,3) and (7,5) give isRow, rowCol 7, placeMin 3
	/// and placeMax 5.
	/// </summary>
	public PlacementSummary getPlacementSummary ()
	{
        PlacementSummary summary;
        summary = new PlacementSummary();
		int min_r = turnData [0].r;
		int max_r = turnData [0].r;
		int min_c = turnData [0].c;
		int max_c = turnData [0].c;

		foreach (ProposedLetter letter in turnData) {
			if (letter.r < min_r) {
				min_r = letter.r;
			}
			if (letter.r > max_r) {
				max_r = letter.r;
			}
			if (letter.c < min_c) {
				min_c = letter.c;
			}
			if (letter.c > max_c) {
				max_c = letter.c;
			}
		}

		bool same_r = min_r == max_r;
		bool same_c = min_c == max_c;
		if (!same_r && !same_c) {
			summary.isLinear = false;
		} else {
			summary.isLinear = true;
			if (same_r) {
				summary.isRow = true;
				summary.rowCol = min_r;
				summary.placeMin = min_c;
				summary.placeMax = max_c;
			} else {
				summary.isRow = false;
				summary.rowCol = min_c;
				summary.placeMin = min_r;
				summary.placeMax = max_r;
			}
		}

		return summary;
	}

	/// <summary>
	/// A played tile wins over a proposed letter on the same square. An empty string marks an empty
	/// square, and the word scans use it as their stop condition.
	/// </summary>
	public string getLetterAtCoordinates (int row, int column)
    {
        PlayedTile playedTile = game.getPlayedTileAt(row, column);
        if (null != playedTile) {
			return playedTile.getLetter();
		}
		foreach (ProposedLetter letter in turnData) {
			if (letter.r == row && letter.c == column) {
				return letter.letter;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Played tiles can fill gaps. Proposed letters at columns 3 and 5 with a played tile at 4
	/// leave no gap.
	/// </summary>
	private bool areEmptySpacesinWord (PlacementSummary placementSummary)
	{
		if (placementSummary.isRow) {
			for (int i = placementSummary.placeMin; i <= placementSummary.placeMax; i++) {
				if (getLetterAtCoordinates (placementSummary.rowCol, i) == string.Empty) {
					return true;
				}
			}
		} else {
			for (int i = placementSummary.placeMin; i <= placementSummary.placeMax; i++) {
				if (getLetterAtCoordinates (i, placementSummary.rowCol) == string.Empty) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Extends left and right while squares hold letters. A tile with no row neighbours gives min
	/// equal to max.
	/// </summary>
	private WordRange getRowWordAt (int row, int col)
	{
		WordRange wordRange;
		wordRange.isRow = true;
		wordRange.rowCol = row;
		wordRange.min = col;
		wordRange.max = col;
		while (getLetterAtCoordinates(row, wordRange.min - 1) != string.Empty) {
			wordRange.min--;
		}
		while (getLetterAtCoordinates(row, (wordRange.max) + 1) != string.Empty) {
			wordRange.max++;
		}

		return wordRange;
	}
	
	private WordRange getColWordAt (int row, int col)
	{
		WordRange wordRange;
		wordRange.isRow = false;
		wordRange.rowCol = col;
		wordRange.min = row;
		wordRange.max = row;
		while (getLetterAtCoordinates(wordRange.min - 1, col) != string.Empty) {
			wordRange.min--;
		}
		while (getLetterAtCoordinates(wordRange.max + 1, col) != string.Empty) {
			wordRange.max++;
		}

		return wordRange;
	}
	/// <summary>
	/// Looks in both directions from every placed letter and drops single-letter ranges. Contains
	/// stops a word reached from two placed letters from being listed twice.
	/// </summary>
	private List<WordRange> getAllWordsProposed ()
	{
		List<WordRange> allWords = new List<WordRange>();
		foreach (ProposedLetter letter in turnData) {
			WordRange rowWord = getRowWordAt (letter.r, letter.c);
			if (rowWord.min != rowWord.max && !allWords.Contains (rowWord)) {
				allWords.Add (rowWord);
			}
			WordRange colWord = getColWordAt (letter.r, letter.c);
			if (colWord.min != colWord.max && !allWords.Contains (colWord)) {
				allWords.Add (colWord);
			}
		}
		return allWords;
	}

	/// <summary>
	/// Adds the sum of every word's score, a passive-power bonus based on how many words were
	/// formed, and the bonus for using all letters. The local moveScore shadows the field until the
	/// last line.
	/// </summary>
	private void calculateScore ()
	{
		List<WordRange> allWords = getAllWordsProposed ();
		int moveScore = 0;
		foreach (WordRange word in allWords) {
			moveScore += getScoreForRange (word);
		}
		PassivePower passivePower = game.CurrentPlayer.Champ.passivePower;
		if (passivePower != null) {
			int bonusForWords = passivePower.BonusPointsForNumberOfWords (allWords.Count);
			moveScore += bonusForWords;
		}
		if (areAllLettersUsed) {
			moveScore += GameManager.Instance.designInformation.bonusForUsingAllLetters;
		}

		this.moveScore = moveScore;
	}

	/// <summary>
	/// Compares distinct strings only. It is false when no multi-letter word is formed, for example
	/// a lone tile with no neighbours.
	/// </summary>
	private bool areAllWordsInDictionary ()
	{
		List<WordRange> allWords = getAllWordsProposed ();

		List<string> allWordsStr = new List<string> ();
		foreach (WordRange word in allWords) {
			string wordStr = getStringForRange (word);
			if (!allWordsStr.Contains (wordStr)) {
				allWordsStr.Add (wordStr);
			}
		}

		foreach (string str in allWordsStr) {
			if (!game.isLegalWord (str)) {
				return false;
			}
		}

		return allWordsStr.Count > 0;
	}

	/// <summary>
	/// Unlike the overload above, it checks every word and appends each failing string to
	/// incorrectWords instead of stopping at the first.
	/// </summary>
	private bool areAllWordsInDictionary (ref List<string> incorrectWords)
	{
		List<WordRange> allWords = getAllWordsProposed ();
		
		List<string> allWordsStr = new List<string> ();
		foreach (WordRange word in allWords) {
			string wordStr = getStringForRange (word);
			if (!allWordsStr.Contains (wordStr)) {
				allWordsStr.Add (wordStr);
			}
		}
		
		foreach (string str in allWordsStr) {
			if (!game.isLegalWord (str)) {
                incorrectWords.Add (str);
			}
		}

		return incorrectWords.Count == 0 && allWordsStr.Count > 0;
	}

	/// <summary>
	/// Starts from the score-grid value for the champion. A placed letter with rackIndex outside
	/// 0–6, such as -1 from JSON, uses the design letter score; otherwise the rack prices it for
	/// that square type. Squares not being placed add only the grid value.
	/// </summary>
	private int GetPointsForLetter(string s, int row, int col) {
		int squarePoints = game.GetScoreGridAt (game.CurrentPlayer.Champ, row, col);
		foreach (ProposedLetter letter in turnData) {
			if (letter.r == row && letter.c == col) {
				if (letter.rackIndex < 0 || letter.rackIndex >= 7) {
					return GameManager.Instance.designInformation.GetLetterScore (letter.letter) + squarePoints;
				}
				return Player.Rack.GetPointsForRackIndex (letter.rackIndex, game.GetBoardSquareAt (row, col)) + squarePoints;
			}
		}
		return squarePoints;
    }
	private bool IsBeingPlaced(int row, int col) {
		foreach (ProposedLetter letter in turnData) {
			if (letter.r == row && letter.c == col) {
				return true;
			}
		}
		return false;
    }

	/// <summary>
	/// Multipliers count only on squares being placed now, and word multipliers multiply together.
	/// For example, letters worth 2 and 3, the first on a letter multiplier of 2 and the second on
	/// a word multiplier of 3, give (2*2+3)*3 = 21.
	/// </summary>
	private int getScoreForRange (WordRange wr)
	{
		int wordMultiplier = 1;
		int total = 0;
		int row = wr.rowCol;
		int col = wr.rowCol;
		for (int x = wr.min; x <= wr.max; x++) {
			if (wr.isRow) {
				col = x;
			} else {
				row = x;
			}
			int letterMultiplier = 1;
			bool tilePlaced = IsBeingPlaced (row, col);
			if (tilePlaced) {
				wordMultiplier *= game.WordMultiplerForCoordinates (row, col);
				letterMultiplier = game.LetterMultiplierForCoordinates (row, col);
			}
			string letter = getLetterAtCoordinates (row, col);
			int letterScore = GetPointsForLetter(letter, row, col);
			total += letterScore * letterMultiplier;
		}
		return total * wordMultiplier;
	}

	public string getStringForRange (WordRange wordRange)
	{
		StringBuilder sb = new StringBuilder ();
		for (int x = wordRange.min; x <= wordRange.max; x++) {
			if (wordRange.isRow) {
				sb.Append (getLetterAtCoordinates (wordRange.rowCol, x));
			} else {
				sb.Append (getLetterAtCoordinates (x, wordRange.rowCol));
			}
		}
		return sb.ToString ();
	}

	/// <summary>
	/// An empty placement returns early with NoTilesOnBoard. Otherwise it finds the head and foot
	/// squares and the primary word, then the dictionary result, score and status. It lists each
	/// perpendicular word, then the primary word, each with a mask of which squares were placed
	/// this turn.
	/// </summary>
	public MoveSummary getMoveSummary ()
	{
        MoveSummary summary;
        summary = new MoveSummary();
		summary.words = new List<WordSummary>();
		summary.playedBoardTiles = new List<SpecialBoardTileType>();

		if (turnData.Count == 0) {
			summary.noMove = true;
			summary.isLegalMove = false;
			summary.points = 0;
			summary.primaryWord = null;
			summary.moveStatus = MoveStatus.NoTilesOnBoard;
			return summary;
		}
		summary.noMove = false;
        PlacementSummary placementSummary = getPlacementSummary();

		if (turnData.Count == 1) {
			WordRange wordRange = getRowWordAt (turnData [0].r, turnData [0].c);
			WordRange wordRange2 = getColWordAt (turnData [0].r, turnData [0].c);
			// For a single tile the longer of its row and column words is primary, and a tie goes
			// to the row.
			if (wordRange.max - wordRange.min >= wordRange2.max - wordRange2.min) {
				summary.headRow = wordRange.rowCol;
				summary.footRow = wordRange.rowCol;
				summary.headColumn = wordRange.min;
				summary.footColumn = wordRange.max;
				summary.primaryWord = getStringForRange (wordRange);
			} else {
				summary.headRow = wordRange2.min;
				summary.footRow = wordRange2.max;
				summary.headColumn = wordRange2.rowCol;
				summary.footColumn = wordRange2.rowCol;
				summary.primaryWord = getStringForRange (wordRange2);
			}
		} else if (placementSummary.isLinear) {
			if (placementSummary.isRow) {
				summary.headRow = placementSummary.rowCol;
				summary.footRow = placementSummary.rowCol;
				// The head comes from the word around the first placed position and the foot from
				// the word around the last. The primary text is read from the head range, which
				// reaches the foot once there are no gaps.
				WordRange headWord = getRowWordAt (placementSummary.rowCol, placementSummary.placeMin);
				WordRange footWord = getRowWordAt (placementSummary.rowCol, placementSummary.placeMax);
				summary.headColumn = headWord.min;
				summary.footColumn = footWord.max;
				summary.primaryWord = getStringForRange (headWord);
			} else {
				summary.headColumn = placementSummary.rowCol;
				summary.footColumn = placementSummary.rowCol;
				WordRange headWord = getColWordAt (placementSummary.placeMin, placementSummary.rowCol);
				WordRange footWord = getColWordAt (placementSummary.placeMax, placementSummary.rowCol);
				summary.headRow = headWord.min;
				summary.footRow = footWord.max;
				summary.primaryWord = getStringForRange (headWord);
			}
		} else {
			// The status set here is replaced by getMoveStatus below.
			summary.moveStatus = MoveStatus.TilesNotInLine;
			summary.headRow = turnData [0].r;
			summary.headColumn = turnData [0].c;
			summary.footRow = turnData [0].r;
			summary.footColumn = turnData [0].c;
			foreach (ProposedLetter po in turnData) {
				//If the tile is higher up/further up the column add up how high or far.
				if (po.r + po.c < summary.headRow + summary.headColumn) {
					summary.headRow = po.r;
					summary.headColumn = po.c;
				}
				//If tile is lower/further right add how low and far right it is.
				if (po.r + po.c > summary.footRow + summary.footColumn) {
					summary.footRow = po.r;
					summary.footColumn = po.c;
				}
			}
			summary.primaryWord = string.Empty;
		}

		//Confirm all words are correct.
		List<string> incorrectWords = new List<string> ();
		bool incorrect = areAllWordsInDictionary (ref incorrectWords);
		summary.incorrectWords = incorrectWords;
		
		//Calculate the points based on all words.
		summary.points = getScore ();
		
		//Get Legal move status.
		summary.moveStatus = getMoveStatus ();
		summary.isLegalMove = summary.moveStatus == MoveStatus.LegalMove;
		
		// Coordinates of the placed letters. Tuple equality compares the values, so Contains
		// matches by position.
		List<Tuple<int, int>> one = new List<Tuple<int, int>> ();
		foreach (ProposedLetter p in turnData) {
			one.Add (new Tuple<int,int> (p.r, p.c));
            SpecialBoardTileType m_SpecialTileType = game.GetBoardSquareAt (p.r, p.c);
			summary.playedBoardTiles.Add (m_SpecialTileType);
			//Get outside words created. e.g. if the primary was row, go col
			WordRange subordinate;
			if (placementSummary.isRow) {
				subordinate = getColWordAt (p.r, p.c);
			} else {
				subordinate = getRowWordAt (p.r, p.c);
			}
            // Single-letter cross ranges are skipped, so only real words are listed.
            if (subordinate.max != subordinate.min) {
                WordSummary wordSummary;
                wordSummary = new WordSummary();
                wordSummary.word = getStringForRange (subordinate);
                wordSummary.placedMask = new List<bool>();
                foreach (Tuple<int, int> tup in subordinate.Coordinates) {
                    wordSummary.placedMask.Add(one.Contains(tup));
                }
                summary.words.Add (wordSummary);
            }
		}
		//Get primary word usage to see which letters haven't been used.
		WordRange primary;
		// The primary word is read from the first placed letter along the placement direction.
		if (placementSummary.isRow) {
			primary = getRowWordAt (turnData [0].r, turnData [0].c);
		} else {
			primary = getColWordAt (turnData [0].r, turnData [0].c);
		}
		if (primary.min != primary.max) {
            WordSummary wordSummary;
            wordSummary = new WordSummary();
            wordSummary.word = getStringForRange (primary);
            wordSummary.placedMask = new List<bool>();
            foreach (Tuple<int, int> tup in primary.Coordinates) {
                wordSummary.placedMask.Add(one.Contains(tup));
            }
            summary.words.Add (wordSummary);
		}
		return summary;
	}
}
