/*
 * One MoveSearch is built per search, and it holds all of the search state: rack counts, letter
 * values and the arrays for the line being searched. IterateAllMoveOptions feeds it each row and
 * then each column, and the other public finders wrap that loop to collect, filter or rank the
 * MoveOption values it reports. Within a line, SearchLine picks candidate spans and SearchWord
 * rejects spans whose fixed tail fails the dictionary. Extend then fills the span's empty squares
 * from the rack by a depth-first recursion pruned by prefix checks, and OnWordFound scores each
 * completed word. FindAnagrams runs the same recursion on a board with no squares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The move finder behind the AI players, the rack refill, the smart shuffle and the hint powers. It finds every
// placement of rack letters that NormalMove accepts (tiles in one line on empty squares, no gap, every word formed in
// the dictionary, touching the played tiles or covering a centre square, two tiles at least on an empty board) and
// scores it as NormalMove does, through the score grid of the game. Meteor squares are left alone, as the board
// does not let a tile be dropped there. Each search is a coroutine that lets a frame pass when it runs long.
public class WordFinder : MonoBehaviour
{
    /// <summary>
    /// Set by the first WordFinder to wake. The search methods are all static and never read it.
    /// </summary>
    public static WordFinder Instance { get; private set; }

    // NormalMove adds the bonus for using all letters when the tiles placed fill a whole rack.
    private const int FullRackSize = 7;
    /// <summary>
    /// Seconds of real time a search may run before it yields a frame. It is checked only between
    /// whole lines or anagram lengths, so one slow line can run past it.
    /// </summary>
    private const float SearchTimePerFrame = 0.05f;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second WordFinder removes only this component, not its GameObject.
            Destroy(this);
        }
    }

    public static IEnumerator IterateAllMoveOptions(Champ champ, string[,] grid, SpecialBoardTileType[,] bonus, int[,] scores, List<string> rack, Action<MoveOption> onOption, Action onDone)
    {
        MoveSearch search = new MoveSearch(champ, grid, bonus, scores, rack, onOption);
        // Real time, so the frame budget does not depend on the game's time scale.
        float lastFrameTime = Time.realtimeSinceStartup;
        for (int line = 0; line < search.LineCount; line++)
        {
            search.SearchLine(line);
            if (Time.realtimeSinceStartup - lastFrameTime > SearchTimePerFrame)
            {
                yield return null;
                lastFrameTime = Time.realtimeSinceStartup;
            }
        }
        onDone();
    }

    public static IEnumerator FindAllMoveOptions(Champ champ, string[,] grid, SpecialBoardTileType[,] bonus, int[,] scores, List<string> rack, Action<List<MoveOption>> callback)
    {
        List<MoveOption> options = new List<MoveOption>();
        // Run as a Unity coroutine, yielding the inner enumerator waits for it to finish, so
        // options is complete before the callback.
        yield return IterateAllMoveOptions(champ, grid, bonus, scores, rack, options.Add, () => { });
        callback(options);
    }

    // The highest scoring move as ((range, word), points); points -1 when there is no move.
    public static IEnumerator findBestWordOption(string[,] grid, SpecialBoardTileType[,] bonus, int[,] scores, List<string> rack, Champ champ, Action<Tuple<Tuple<WordRange, string>, int>> callback)
    {
        // The -1 sentinel lets any found move, even one worth 0, replace it. With no moves at all,
        // the callback gets an empty word, the default range and -1.
        MoveOption best = new MoveOption(default(WordRange), string.Empty, -1, false, null, 0);
        yield return IterateAllMoveOptions(champ, grid, bonus, scores, rack, (MoveOption option) =>
        {
            // The strict comparison keeps the first move found among equal scores, so ties go to
            // the earliest line searched.
            if (option.points > best.points)
            {
                best = option;
            }
        }, () => { });
        callback(AsWordOption(best));
    }

    // A move picked at random among the best scoring topPercentile of all moves.
    public static IEnumerator findGoodWordOption(string[,] grid, SpecialBoardTileType[,] bonus, int[,] scores, List<string> rack, Champ champ, float topPercentile, Action<Tuple<Tuple<WordRange, string>, int>> callback)
    {
        List<MoveOption> options = null;
        yield return FindAllMoveOptions(champ, grid, bonus, scores, rack, (List<MoveOption> ret) => { options = ret; });
        MoveOption chosen = new MoveOption(default(WordRange), string.Empty, -1, false, null, 0);
        if (options.Count > 0)
        {
            options.Sort(MoveOption.CompareScore);
            // topCount rounds up and is at least 1. With 37 options and topPercentile 0.1, 3.7
            // becomes 4, so one of the first 4 sorted options is picked. With topPercentile 0 it
            // is still 1.
            int topCount = Mathf.Max(1, Mathf.CeilToInt(options.Count * topPercentile));
            chosen = options[UnityEngine.Random.Range(0, topCount)];
        }
        callback(AsWordOption(chosen));
    }

    // The empty squares that some move places a tile on; with letterCount > 0, only moves whose word has that many
    // letters count. The rack may hold nulls (empty slots).
    public static IEnumerator FindLegalTilePlacements(string[,] grid, SpecialBoardTileType[,] bonus, int[,] scores, List<string> rack, Action<bool[,]> callback, int letterCount)
    {
        // Indexed [row, column] like grid. A square is marked when any qualifying move places a
        // tile on it.
        bool[,] reachable = new bool[grid.GetLength(0), grid.GetLength(1)];
        // No champ is passed, so points skip any passive power; that changes scores, not which
        // squares are reachable.
        yield return IterateAllMoveOptions(null, grid, bonus, scores, rack, (MoveOption option) =>
        {
            // letterCount is compared with the whole word, board tiles included, not just the
            // tiles placed.
            if (letterCount == 0 || option.word.Length == letterCount)
            {
                List<Tuple<int, int>> coordinates = option.range.Coordinates;
                // placedIndexes are positions within the word, looked up by the same position in
                // the range's Coordinates list to find the board square.
                foreach (int index in option.placedIndexes)
                {
                    reachable[coordinates[index].Item1, coordinates[index].Item2] = true;
                }
            }
        }, () => { });
        callback(reachable);
    }

    // The words that the letters alone make, off the board: each as if laid from square 0 of row 0, worth its
    // letters (and the bonus for using all letters when it fills a whole rack).
    public static IEnumerator FindAnagrams(List<string> letters, Action<List<MoveOption>> callback)
    {
        List<MoveOption> options = new List<MoveOption>();
        // A 0x0 board: only the rack counts and letter values are used, through SearchAnagrams.
        MoveSearch search = new MoveSearch(null, new string[0, 0], new SpecialBoardTileType[0, 0], new int[0, 0], letters, options.Add);
        float lastFrameTime = Time.realtimeSinceStartup;
        // letters.Count includes null slots, which the rack counts skip; a length beyond the real
        // letters finds nothing because the counts run out.
        for (int length = 2; length <= letters.Count; length++)
        {
            search.SearchAnagrams(length);
            if (Time.realtimeSinceStartup - lastFrameTime > SearchTimePerFrame)
            {
                yield return null;
                lastFrameTime = Time.realtimeSinceStartup;
            }
        }
        callback(options);
    }

    /// <summary>
    /// Keeps range, word and points, and drops the bingo flag, placed indexes and cross-word count.
    /// </summary>
    private static Tuple<Tuple<WordRange, string>, int> AsWordOption(MoveOption option)
    {
        return new Tuple<Tuple<WordRange, string>, int>(new Tuple<WordRange, string>(option.range, option.word), option.points);
    }

    // One search: the board, the rack as letter counts and the letter values, walked line by line.
    private class MoveSearch
    {
        /// <summary>
        /// Slot 26 of rackCounts counts blanks; slots 0 to 25 count 'a' to 'z'.
        /// </summary>
        private const int Blank = 26;

        private string[,] grid;
        private SpecialBoardTileType[,] bonus;
        private int[,] scores;
        /// <summary>
        /// First dimension of grid, bonus and scores.
        /// </summary>
        private int height;
        /// <summary>
        /// Second dimension of grid, bonus and scores.
        /// </summary>
        private int width;
        private Action<MoveOption> onOption;
        private DictionaryWordCheck dictionary;
        private PassivePower passivePower;
        /// <summary>
        /// Read once here; every word found by this search uses this value.
        /// </summary>
        private int bingoBonus;

        private int[] rackCounts = new int[27];
        /// <summary>
        /// Non-null rack entries. It caps how many empty squares a span may cover.
        /// </summary>
        private int rackSize;
        private int[] letterPoints = new int[26];
        /// <summary>
        /// Value of each letter's uppercase form, which is how placed blanks are written.
        /// </summary>
        private int[] blankPoints = new int[26];

        // The line being searched: a row (isRow) or a column, square by square.
        private bool isRow;
        /// <summary>
        /// Index of the row or column being searched.
        /// </summary>
        private int rowCol;
        private int lineLength;
        /// <summary>
        /// Lowercase letter on each square of the line, or '\0' where the square is empty.
        /// </summary>
        private char[] lineLetters;
        /// <summary>
        /// True where an empty square has board tiles beside it across the line, so a tile there
        /// forms a second word.
        /// </summary>
        private bool[] crossWord;
        /// <summary>
        /// Bit n is set when letter 'a' + n makes a dictionary word across this square; it is read
        /// only where crossWord is set.
        /// </summary>
        private int[] crossAllowed;
        /// <summary>
        /// Sum of the scores grid values of the cross word's board tiles.
        /// </summary>
        private int[] crossPoints;
        /// <summary>
        /// Length of the cross word including the square itself; 1 when there is no cross word.
        /// </summary>
        private int[] crossLength;

        // The word being built over squares [wordStart, wordStart + wordLength).
        private int wordStart;
        private int wordLength;
        /// <summary>
        /// Sized for words of up to 16 letters.
        /// </summary>
        private char[] wordLetters = new char[16];
        private bool[] wordBlanks = new bool[16];

        public MoveSearch(Champ champ, string[,] _grid, SpecialBoardTileType[,] _bonus, int[,] _scores, List<string> rack, Action<MoveOption> _onOption)
        {
            grid = _grid;
            bonus = _bonus;
            scores = _scores;
            height = grid.GetLength(0);
            width = grid.GetLength(1);
            onOption = _onOption;
            dictionary = DictionaryWordCheck.Instance;
            passivePower = champ != null ? champ.passivePower : null;
            bingoBonus = GameManager.Instance.designInformation.bonusForUsingAllLetters;

            foreach (string letter in rack)
            {
                // A null slot is an empty rack slot and adds nothing, not even to rackSize.
                if (letter == null)
                {
                    continue;
                }
                // A space, or a letter whose lowercase differs from it, counts as a blank. For
                // example, the rack ["a", "A", " ", null] gives one 'a', two blanks and rackSize
                // 3.
                if (letter == " " || letter.ToLower() != letter)
                {
                    rackCounts[Blank]++;
                }
                else
                {
                    rackCounts[letter[0] - 'a']++;
                }
                rackSize++;
            }

            // A placed letter is worth what Rack.GetPointsForRackIndex gives: its value, through the passive power.
            for (int i = 0; i < 26; i++)
            {
                string letter = ((char)('a' + i)).ToString();
                letterPoints[i] = PointsForPlacedLetter(letter);
                blankPoints[i] = PointsForPlacedLetter(letter.ToUpper());
            }
        }

        public int LineCount
        {
            // Each row and each column is one line, so a 15x15 board has 30.
            get { return height + width; }
        }

        private int PointsForPlacedLetter(string letter)
        {
            int points = GameManager.Instance.designInformation.GetLetterScore(letter);
            if (passivePower != null)
            {
                // Applied as if the letter lay on a plain square; square multipliers are added
                // later in OnWordFound.
                points = passivePower.GetPointsForLetter(letter, points, true, SpecialBoardTileType.None);
            }
            return points;
        }

        /// <summary>
        /// Row and Column map a position along the current line to grid coordinates: in a row the
        /// position is the column, in a column it is the row.
        /// </summary>
        private int Row(int index)
        {
            return isRow ? rowCol : index;
        }

        private int Column(int index)
        {
            return isRow ? index : rowCol;
        }

        private bool IsFilled(int index)
        {
            return lineLetters[index] != '\0';
        }

        // Lines 0..height-1 are the rows, the others the columns.
        public void SearchLine(int line)
        {
            isRow = line < height;
            rowCol = isRow ? line : line - height;
            lineLength = isRow ? width : height;
            // Fresh arrays for every line, so no cross-word data carries over from the previous
            // line.
            lineLetters = new char[lineLength];
            crossWord = new bool[lineLength];
            crossAllowed = new int[lineLength];
            crossPoints = new int[lineLength];
            crossLength = new int[lineLength];

            for (int i = 0; i < lineLength; i++)
            {
                string letter = grid[Row(i), Column(i)];
                if (letter != string.Empty)
                {
                    // Board letters are stored lowercased, so a blank on the board is matched by
                    // its letter in the prefix and suffix checks.
                    lineLetters[i] = char.ToLower(letter[0]);
                }
                else
                {
                    // Cross-word data is needed only for empty squares, the only squares a tile
                    // may go on.
                    FindCrossWord(i);
                }
            }

            for (int start = 0; start < lineLength; start++)
            {
                // A span may not start just after a board tile, because that tile would belong to
                // the word; the span that starts at the tile covers it.
                if (start > 0 && IsFilled(start - 1))
                {
                    continue;
                }

                int emptySquares = 0;
                bool hasBoardTile = false;
                bool touchesBoard = false;
                int lastEmpty = -1;
                for (int end = start; end < lineLength; end++)
                {
                    if (IsFilled(end))
                    {
                        hasBoardTile = true;
                    }
                    else
                    {
                        // A meteor square ends every span from this start that would reach it.
                        if (bonus[Row(end), Column(end)] == SpecialBoardTileType.MR)
                        {
                            break;
                        }
                        emptySquares++;
                        // More empty squares than rack tiles cannot all be filled; with 3 tiles on
                        // the rack, the loop stops at the 4th empty square.
                        if (emptySquares > rackSize)
                        {
                            break;
                        }
                        lastEmpty = end;
                        // An empty square that has a cross word or is a CN square anchors the
                        // span. Board tiles inside the span anchor it through hasBoardTile.
                        if (crossWord[end] || bonus[Row(end), Column(end)] == SpecialBoardTileType.CN)
                        {
                            touchesBoard = true;
                        }
                    }

                    // These ends are not searched: a one-square span, a span of board tiles only,
                    // or a span with a board tile right after it, since the word would run on into
                    // that tile.
                    if (end == start || emptySquares == 0 || (end + 1 < lineLength && IsFilled(end + 1)))
                    {
                        continue;
                    }
                    // The span neither contains nor touches a board tile and covers no centre
                    // square.
                    if (!hasBoardTile && !touchesBoard)
                    {
                        continue;
                    }
                    // A one-tile move is searched in only one direction, so it is not listed
                    // twice. A tile making a 3-letter row word and a 2-letter column word is
                    // searched only in its row. With 2 letters each way, it is also searched in
                    // its row, because ties go to the row.
                    if (emptySquares == 1 && !IsPrimaryLineOfOneTile(end - start + 1, crossLength[lastEmpty]))
                    {
                        continue;
                    }
                    SearchWord(start, end - start + 1, lastEmpty);
                }
            }
        }

        // A single tile makes one move though it lies in a row and a column: NormalMove takes the longer of its two
        // words as the primary one, the row on a tie.
        private bool IsPrimaryLineOfOneTile(int lineWordLength, int otherWordLength)
        {
            return isRow ? lineWordLength >= otherWordLength : lineWordLength > otherWordLength;
        }

        // The word across the line through empty square i: which letters may go there and what its other letters
        // are worth.
        private void FindCrossWord(int i)
        {
            int r = Row(i);
            int c = Column(i);
            // The step runs across the line: down the column for a row search, along the row for a
            // column search.
            int dr = isRow ? 1 : 0;
            int dc = isRow ? 0 : 1;

            string before = string.Empty;
            int points = 0;
            int rr = r - dr;
            int cc = c - dc;
            // Walks back to gather the letters before the square, prepending them so they stay in
            // board order, and adds each tile's scores value.
            while (rr >= 0 && cc >= 0 && grid[rr, cc] != string.Empty)
            {
                before = grid[rr, cc] + before;
                points += scores[rr, cc];
                rr -= dr;
                cc -= dc;
            }
            string after = string.Empty;
            rr = r + dr;
            cc = c + dc;
            while (rr < height && cc < width && grid[rr, cc] != string.Empty)
            {
                after = after + grid[rr, cc];
                points += scores[rr, cc];
                rr += dr;
                cc += dc;
            }

            // Counts the empty square itself: 'c' before and 'at' after give 4.
            crossLength[i] = before.Length + 1 + after.Length;
            // 1 means no neighbours across, so crossWord stays false and any letter may go here.
            if (crossLength[i] == 1)
            {
                return;
            }
            crossWord[i] = true;
            crossPoints[i] = points;
            // Each letter is tested once per square here, so Extend checks the cross word with a
            // bit test instead of a dictionary lookup.
            for (int letter = 0; letter < 26; letter++)
            {
                if (dictionary.IsValidWord(before + (char)('a' + letter) + after))
                {
                    crossAllowed[i] |= 1 << letter;
                }
            }
        }

        private void SearchWord(int start, int length, int lastEmpty)
        {
            wordStart = start;
            wordLength = length;
            // When the span ends in board tiles after its last empty square, those tiles form a
            // fixed tail. A span of 5 with lastEmpty at start + 2 gives a 2-letter tail from start
            // + 3. It is passed to the dictionary's suffix check with the word length, before any
            // recursion.
            if (lastEmpty < start + length - 1)
            {
                string tail = new string(lineLetters, lastEmpty + 1, start + length - 1 - lastEmpty);
                if (!dictionary.IsValidSuffixLower(tail, length))
                {
                    return;
                }
            }
            Extend(0);
        }

        private bool IsValidPrefix(int count)
        {
            return dictionary.IsValidPrefixLower(new string(wordLetters, 0, count), wordLength);
        }

        private void Extend(int position)
        {
            // Reached only after IsValidPrefix has accepted all wordLength letters.
            if (position == wordLength)
            {
                OnWordFound();
                return;
            }

            int square = wordStart + position;
            // Board tiles are fixed: their letter is copied and the search goes on without using
            // the rack.
            if (IsFilled(square))
            {
                wordLetters[position] = lineLetters[square];
                wordBlanks[position] = false;
                if (IsValidPrefix(position + 1))
                {
                    Extend(position + 1);
                }
                return;
            }

            for (int letter = 0; letter < 26; letter++)
            {
                // Letters that would not make a word across are skipped before the rack is
                // touched.
                if (crossWord[square] && (crossAllowed[square] & (1 << letter)) == 0)
                {
                    continue;
                }
                wordLetters[position] = (char)('a' + letter);
                // The real tile is tried first, then a blank as the same letter, so one word may
                // be reported twice, once each way. Each branch returns the count it took, so the
                // rack counts are whole again after the loop.
                if (rackCounts[letter] > 0)
                {
                    wordBlanks[position] = false;
                    rackCounts[letter]--;
                    if (IsValidPrefix(position + 1))
                    {
                        Extend(position + 1);
                    }
                    rackCounts[letter]++;
                }
                if (rackCounts[Blank] > 0)
                {
                    wordBlanks[position] = true;
                    rackCounts[Blank]--;
                    if (IsValidPrefix(position + 1))
                    {
                        Extend(position + 1);
                    }
                    rackCounts[Blank]++;
                }
            }
        }

        // Scores the word as NormalMove.calculateScore does: each word formed, its placed letters times their letter
        // multipliers, times the word multipliers of the squares placed on; then the passive bonus for the number of
        // words and the bonus for using all letters.
        private void OnWordFound()
        {
            char[] word = new char[wordLength];
            List<int> placedIndexes = new List<int>();
            int wordPoints = 0;
            int wordMultiplier = 1;
            int crossWordsPoints = 0;
            int crossWordCount = 0;

            for (int position = 0; position < wordLength; position++)
            {
                int square = wordStart + position;
                int r = Row(square);
                int c = Column(square);
                if (IsFilled(square))
                {
                    // A board tile keeps its grid letter as stored and adds only its scores value,
                    // with no square multiplier.
                    word[position] = grid[r, c][0];
                    wordPoints += scores[r, c];
                    continue;
                }

                int letter = wordLetters[position] - 'a';
                // A placed blank is written uppercase, the same way the rack marks blanks.
                word[position] = wordBlanks[position] ? char.ToUpper(wordLetters[position]) : wordLetters[position];
                placedIndexes.Add(position);

                int letterMultiplier = Game.SpecialBoardTileTypeToLetterMultiplier(bonus[r, c]);
                int squareWordMultiplier = Game.SpecialBoardTileTypeToWordMultiplier(bonus[r, c]);
                // A letter worth 3, with scores value 0, on a square whose letter multiplier is 3
                // gives (3 + 0) * 3 = 9.
                int letterScore = ((wordBlanks[position] ? blankPoints[letter] : letterPoints[letter]) + scores[r, c]) * letterMultiplier;
                wordPoints += letterScore;
                wordMultiplier *= squareWordMultiplier;
                if (crossWord[square])
                {
                    crossWordCount++;
                    // The cross word gets the full placed-letter score plus its other tiles,
                    // multiplied only by this square's word multiplier.
                    crossWordsPoints += (crossPoints[square] + letterScore) * squareWordMultiplier;
                }
            }

            // For example, main-word letter scores 2 + 9 + 1 with one word multiplier of 2 give 12
            // * 2 = 24. A cross word (4 + 9) * 1 = 13 is added, for 37.
            int points = wordPoints * wordMultiplier + crossWordsPoints;
            if (passivePower != null)
            {
                // 1 + crossWordCount counts the main word plus each cross word formed.
                points += passivePower.BonusPointsForNumberOfWords(1 + crossWordCount);
            }
            // Only placing exactly 7 tiles counts, however long the word is.
            bool isBingo = placedIndexes.Count == FullRackSize;
            if (isBingo)
            {
                points += bingoBonus;
            }

            WordRange range;
            range.isRow = isRow;
            range.rowCol = rowCol;
            // min and max are inclusive positions along the line.
            range.min = wordStart;
            range.max = wordStart + wordLength - 1;
            onOption(new MoveOption(range, new string(word), points, isBingo, placedIndexes, crossWordCount));
        }

        // Words of the given length from the rack letters alone.
        public void SearchAnagrams(int length)
        {
            wordLength = length;
            ExtendAnagram(0);
        }

        private void ExtendAnagram(int position)
        {
            if (position == wordLength)
            {
                OnAnagramFound();
                return;
            }

            // The same recursion as Extend, without board squares or cross words: each letter is
            // tried as a real tile, then as a blank.
            for (int letter = 0; letter < 26; letter++)
            {
                wordLetters[position] = (char)('a' + letter);
                if (rackCounts[letter] > 0)
                {
                    wordBlanks[position] = false;
                    rackCounts[letter]--;
                    if (IsValidPrefix(position + 1))
                    {
                        ExtendAnagram(position + 1);
                    }
                    rackCounts[letter]++;
                }
                if (rackCounts[Blank] > 0)
                {
                    wordBlanks[position] = true;
                    rackCounts[Blank]--;
                    if (IsValidPrefix(position + 1))
                    {
                        ExtendAnagram(position + 1);
                    }
                    rackCounts[Blank]++;
                }
            }
        }

        private void OnAnagramFound()
        {
            char[] word = new char[wordLength];
            List<int> placedIndexes = new List<int>();
            int points = 0;
            for (int position = 0; position < wordLength; position++)
            {
                int letter = wordLetters[position] - 'a';
                word[position] = wordBlanks[position] ? char.ToUpper(wordLetters[position]) : wordLetters[position];
                // Plain letter values only, with no square bonuses and no passive bonus for the
                // number of words.
                points += wordBlanks[position] ? blankPoints[letter] : letterPoints[letter];
                placedIndexes.Add(position);
            }
            // Every letter comes from the rack, so the word length equals the tiles used.
            bool isBingo = wordLength == FullRackSize;
            if (isBingo)
            {
                points += bingoBonus;
            }

            WordRange range;
            range.isRow = true;
            range.rowCol = 0;
            range.min = 0;
            range.max = wordLength - 1;
            onOption(new MoveOption(range, new string(word), points, isBingo, placedIndexes, 0));
        }
    }
}
