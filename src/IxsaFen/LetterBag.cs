/*
 * Holds the remaining tiles as one string, one character per tile, where position 0 is the next
 * tile dealt. A new bag is built from the design distribution and shuffled; a saved bag is
 * restored from the "q" and "d" JSON keys that AsJSONObject writes, keeping its saved order. The
 * remove methods take a tile out and count it as dealt, the swap methods trade a tile with a
 * random bag position without changing the bag's length, and adding tiles always reshuffles.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using SimpleJSON;

public class LetterBag
{
    /// <summary>
    /// Tile order here is deal order, so reordering it changes which tiles players receive next.
    /// </summary>
    private string letterQueue;

    /// <summary>
    /// Only the three remove methods increment this; swaps, AddTiles and RemoveMatchingTiles leave
    /// it unchanged.
    /// </summary>
    private int dealtLetters;

    public LetterBag()
    {
        letterQueue = string.Empty;
        StringBuilder strUnShuffledBag = new StringBuilder();
        List<LetterDistribution> letterDist = GameManager.Instance.designInformation.initialBagDistribution;
        for (int i = 0; i < letterDist.Count; i++)
        {
            // Only the first character of each entry is used, repeated letterAmount times, so
            // letter "e" with amount 3 appends "eee".
            strUnShuffledBag.Append(letterDist[i].letter[0], letterDist[i].letterAmount);
        }

        letterQueue = strUnShuffledBag.ToString();
        ShuffleBag();
    }

    public LetterBag(JSONObject obj)
    {
        letterQueue = (string)obj["q"];
        dealtLetters = (int)obj["d"];
        // Restored letters are lowercased; the constructor does not shuffle, so the saved deal
        // order is preserved.
        letterQueue = letterQueue.ToLower();
    }

    public int RemainingCount {
    	get {
    		return letterQueue.Length;
    	}
    }

    public int DealtLetters {
    	get {
    		return dealtLetters;
    	}
    }

    public string LetterQueue {
    	get {
    		return letterQueue;
    	}
    }

    public string removeTile() {
        if(string.IsNullOrEmpty(letterQueue))
        {
            return null;
        }

        // Deals from the front; the rest of the queue moves up by one.
        string removedLetter = letterQueue.Substring(0, 1);
        letterQueue =
            letterQueue.Substring(1,letterQueue.Length - 1);
    
        dealtLetters++;

        return removedLetter;
    }

    public string removeTileExclude(List<string> lettersToExclude) {
        if(string.IsNullOrEmpty(letterQueue)) {
            return null;
        }

        // Scans from the front and takes the first tile not in the exclusion list. With queue
        // "aab" and exclusion ["a"], it returns "b" and leaves "aa". If every tile is excluded, it
        // returns null and the bag is unchanged.
        for(int index = 0; index < letterQueue.Length; index++) {
            string candidateLetter = letterQueue.Substring(index, 1);
            if (lettersToExclude.Contains(candidateLetter)) {
                continue;
            }

            string before = letterQueue.Substring(0, index);
            string after = letterQueue.Substring(index + 1, letterQueue.Length - index - 1);
            letterQueue = before + after;
    
            dealtLetters++;
            return candidateLetter;
        }

        return null;
    }

    public string removeTileInclude(string letterToRequire) {
        if(string.IsNullOrEmpty(letterQueue)) {
            return null;
        }

        // Takes the first occurrence of the requested letter; when the letter is absent, it
        // returns null and the queue is unchanged.
        for(int index = 0; index < letterQueue.Length; index++) {
            string candidateLetter = letterQueue.Substring(index, 1);
            if (letterToRequire != candidateLetter) {
                continue;
            }

            string before = letterQueue.Substring(0, index);
            string after = letterQueue.Substring(index + 1, letterQueue.Length - index - 1);
            letterQueue = before + after;
    
            dealtLetters++;
            return candidateLetter;
        }

        return null;
    }

    public JSONObject AsJSONObject {
        get {
            JSONObject obj = new JSONObject();
            obj["q"] = letterQueue;
            obj["d"] = dealtLetters;
            return obj;
        }
    }

    /// <summary>
    /// Maps "_" to 0 and uppercase letters from 1 upward ("A" gives 1, "C" gives 3), counting from
    /// uppercase 'A', so lowercase 'a' gives 33.
    /// </summary>
    public int letterToInt(string letter) {
        if (letter == "_") {
            return 0;
        } else {
            char[] ch = letter.ToCharArray();
            return ch[0] - 'A' + 1;
        }
    }

    public string intToLetter(int letterInt) {
        if (letterInt == 0) {
            return "_";
        } else {
            // Inverse of letterToInt: 1 gives "A" and 26 gives "Z".
            char c = (char)((int)'A' + letterInt - 1);
            return string.Empty + c;
        }
    }

    /// <summary>
    /// Puts letters[index] into a random bag position and returns the bag letter that was there, so
    /// the bag size stays the same. With guaranteeDifferent, positions holding a letter already in
    /// the list are skipped: letters ["a","b"] with queue "abc" can only pick position 2, returning
    /// "c" and leaving "abb".
    /// </summary>
    public string SwapTileFor(List<string> letters, int index, bool guaranteeDifferent) {
        string swappedLetter = letters[index];
        char swappedLetterChar = swappedLetter[0];

        string newLetter = swappedLetter; // if we can't find something swap the value
        char[] lettersInChar = letterQueue.ToCharArray();
        var indexesToConsider = new List<int>();

        // Gather all of them for sse in the case where we want to gauranteed that the new letters are differnt
        for (int i = 0; i < lettersInChar.Length; ++i)
        {
            if (!guaranteeDifferent || !letters.Contains(string.Empty + lettersInChar[i]))
            {
                indexesToConsider.Add(i);
            }
        }

        // We reached a scanario where we wanted to ensure new letters, but the bag has the same letters as the games request (has < 6 letters most likely) and we therefore could never get a new letter
        if (indexesToConsider.Count == 0)
        {
            // So grab a random configuration and swap it. This won't break the endgame since these are all in the bag, they just might not all be differnet
            for (int i = 0; i < lettersInChar.Length; ++i)
            {
                indexesToConsider.Add(i);
            }
        }

        // It hit's this case when the bag is empty which shouldn't happen normally, if the bag is empty the game should be over
        if (indexesToConsider.Count == 0)
        {
            return letters[index];
        }

        // Range's upper bound is exclusive for ints, so any candidate position can be picked.
        int indexToSwap = indexesToConsider[UnityEngine.Random.Range(0, indexesToConsider.Count)];

        newLetter = string.Empty + lettersInChar[indexToSwap];
        lettersInChar[indexToSwap] = swappedLetterChar;
        letterQueue = new string(lettersInChar);
        return newLetter;
    }

    public bool SwapTileFor(string letter, int index, string letterToSwapFor) {
        // Writes the given letter over a random position holding letterToSwapFor, or over any
        // position if there is none; the overwritten bag letter is not returned.
        char letterToSwapForChar = letterToSwapFor[0];

        char[] lettersInChar = letterQueue.ToCharArray();
        var indexesToConsider = new List<int>();

        for(int i = 0; i < lettersInChar.Length; ++i) {
          if (letterToSwapForChar == lettersInChar[i]) {
            indexesToConsider.Add(i);
          }
        }

        if (indexesToConsider.Count == 0) {
          for(int i = 0; i < lettersInChar.Length; ++i) {
              indexesToConsider.Add(i);
          }
        }

        if (indexesToConsider.Count == 0)
        {
            // False only when the bag is empty.
            return false;
        }

        int indexToSwap = indexesToConsider[UnityEngine.Random.Range(0, indexesToConsider.Count)];
        lettersInChar[indexToSwap] = letter[0];
        letterQueue = new string(lettersInChar);
        return true;
    }

    public bool IsLetterInBag(string letter)
    {
        // Substring match on the queue, so a single-character argument checks for that tile.
        return letterQueue.Contains(letter);
    }

    public void ApplyChampTileBagLetters(Champ champ)
    {
        var letters = champ.tileBagLetters;
        if (!string.IsNullOrEmpty(letters))
        {
            // Champ letters are lowercased to match the queue; the bag is reshuffled even when
            // nothing was added.
            this.letterQueue += letters.ToLower();
        }
        ShuffleBag();
    }

    public void ShuffleBag()
    {
        char[] lettersInChar = letterQueue.ToCharArray();
        // Fisher-Yates shuffle: Range(0, i + 1) includes i, so a tile may stay in place.
        for (int i = lettersInChar.Length - 1; i > 0; i--)
        {
            int shuffleIndex = UnityEngine.Random.Range(0, i + 1);
            char lastChar = lettersInChar[i];
            lettersInChar[i] = lettersInChar[shuffleIndex];
            lettersInChar[shuffleIndex] = lastChar;
        }

        letterQueue = new string(lettersInChar);
    }

    /// <summary>
    /// Removes every occurrence of any listed letter and returns those tiles in bag order, without
    /// counting them as dealt.
    /// </summary>
    public List<string> RemoveMatchingTiles(List<string> tilesToRemove)
    {
        StringBuilder newQueue = new StringBuilder();

        List<string> removedTiles = new List<string>();

        for (int i = 0; i < this.letterQueue.Length; i++)
        {
            string tile = this.letterQueue.Substring(i, 1);
            if (tilesToRemove.Contains(tile))
            {
                removedTiles.Add(tile);
            }
            else
            {
                newQueue.Append(tile);
            }
        }
        this.letterQueue = newQueue.ToString();

        return removedTiles;
    }

    public void AddTiles(List<string> tiles)
    {
        foreach (string tile in tiles)
        {
            // Tiles are appended without lowercasing, then the whole bag is reshuffled.
            this.letterQueue += tile;
        }
        ShuffleBag();
    }
}
