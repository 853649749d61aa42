/*
 * Rearranges the local player's rack so that a candidate word sits as one highlighted run of
 * tiles, or falls back to a plain rack shuffle. The constructor reads the mode and tuning values
 * from JSON. `shuffle` runs the mode's coroutine on `BoardMechanic`, which gets options from
 * `WordFinder` and passes them to `ChooseAndExecuteOption`. That method filters them through
 * `bestNOptions` and `MergeIn`, picks one at random, reorders the letters and records the display
 * positions and highlight range. The caller's callback fires after either path.
 */
using System.Collections.Generic;
using UnityEngine;

public enum ShuffleMode
{
    SimpleShuffle, AnagramShuffle, SmartShuffle
}

public class Shuffler {

    ShuffleMode shuffleMode;
    int wordLength;
    bool allowPrefix;
    int optionsRequired;
    int optionsAllowed;
    /// <summary>
    /// Both word modes get the same defaults, while `SimpleShuffle` leaves them at zero.
    /// `WordLength`, `OptionsRequired` and `OptionsAllowed` override only when their node casts to
    /// true. `AllowPrefix` overrides whenever its node is non-null, so an explicit false can turn
    /// prefixes off.
    /// </summary>
    public Shuffler(SimpleJSON.JSONObject obj) {
        shuffleMode = (ShuffleMode)obj["ShuffleMode"].AsInt;

        if (shuffleMode == ShuffleMode.AnagramShuffle) {
            wordLength = 2;
            allowPrefix = true;
            optionsRequired = 5;
            optionsAllowed = 50;
        }

        if (shuffleMode == ShuffleMode.SmartShuffle) {
            wordLength = 2;
            allowPrefix = true;
            optionsRequired = 5;
            optionsAllowed = 50;
        }
        
        if ((bool)obj["WordLength"]) {
                    wordLength = (int)obj["WordLength"];
        }
        if (obj["AllowPrefix"] != null) {
            allowPrefix = (bool)obj["AllowPrefix"];
        }

        if ((bool)obj["OptionsRequired"]) {
            optionsRequired = (int)obj["OptionsRequired"];
        }
        if ((bool)obj["OptionsAllowed"]) {
            optionsAllowed = (int)obj["OptionsAllowed"];
        }
    }

    public System.Collections.IEnumerator shuffle(Game game, System.Action callback) {
        // It stays false for `SimpleShuffle`, or when the word search finds too few options, and
        // that triggers the plain `Rack.Shuffle` fallback below, which also clears any highlight.
        bool didShuffle = false;
        if (shuffleMode == ShuffleMode.SmartShuffle) {
            yield return BoardMechanic.Instance.StartCoroutine(SmartShuffle(game, (ret)=> {didShuffle = ret;}));
        }
        
        if (shuffleMode == ShuffleMode.AnagramShuffle) {
            yield return BoardMechanic.Instance.StartCoroutine(AnagramShuffle(game, (ret)=> {didShuffle = ret;}));
        }

        if (didShuffle == false) {
            Rack rack = game.LocalPlayer.Rack;
            rack.Shuffle();
            rack.HighlightRange = null;
        }
        callback();
    }
    System.Collections.IEnumerator SmartShuffle(Game game, System.Action<bool> callback) {
        Player player = game.LocalPlayer;
        List<MoveOption> results = null;
        // `results` is filled by the `WordFinder` callback before the yield returns, so the choice
        // step sees the finished list.
        yield return BoardMechanic.Instance.StartCoroutine(WordFinder.FindAllMoveOptions(player.Champ, game.GetCurrentGrid(), game.GetBonusTiles(), game.GetScoreGrid(player.Champ), player.Rack.AvailableLetters, (ret) => {results = ret;}));
        callback(ChooseAndExecuteOption(player, results, wordLength, optionsAllowed, optionsRequired));
    }

    System.Collections.IEnumerator AnagramShuffle(Game game, System.Action<bool> callback) {
        Player player = game.LocalPlayer;
        List<string> rack = player.Rack.AvailableLetters;
        List<MoveOption> results = null;
        yield return BoardMechanic.Instance.StartCoroutine(WordFinder.FindAnagrams( rack, (ret) => {results = ret;}));
        callback(ChooseAndExecuteOption(player, results, wordLength, optionsAllowed, optionsRequired));
    }

        /// <summary>
        /// Helper methods for choosing the word from the options list, move the tiles around and set the highlight
        /// </summary>
        /// <param name="player">The player whos rack is shuffling</param> 
        /// <param name="res">The list of different options for the new rack arrangement</param> 
        /// <param name="neededLetters">How many letters need to be in the highlight</param> 
        /// <param name="numberOfOptions">How many options </param> 
        /// <param name="neededOptions">How many options need to exist</param> 
    bool ChooseAndExecuteOption(Player player, List<MoveOption> res, int neededLetters, int numberOfOptions, int neededOptions) {

        List<string> rack = player.Rack.AvailableLetters;
        List<string> extraRackTiles = new List<string>();
        // Keeps at most `optionsAllowed` options, each placing at least `wordLength` tiles. With
        // the defaults 2/50/5, finding only four qualifying options returns false and falls back
        // to the plain shuffle.
        List<MoveOption> validOptions = bestNOptions(res, numberOfOptions, neededLetters);
        if (validOptions.Count < neededOptions) {
            return false;
        }

        MoveOption option = validOptions [Random.Range(0, validOptions.Count)];

        // The word's placed letters become the highlighted block. An uppercase letter in the word
        // is matched as " " in the rack, so that tile is removed as a space.
        foreach (var item in option.placedIndexes) {
            string letter = option.word.Substring(item, 1);
            if (letter.ToUpper() == letter) {
                letter = " ";
            }
            extraRackTiles.Add(letter);
            rack.Remove(letter);
        }

        // Mixes the leftover letters by swapping each position, from the end down, with an earlier
        // one.
        for (int i = rack.Count - 1; i > 0; i--) {
            int j = Random.Range(0, i);
            string temp = rack[i];
            rack[i] = rack[j];
            rack[j] = temp;
        }

        // The leftover letters before `whereToInsert` go in front of the word block and the rest
        // go after it. Example: block [a,t], leftovers [x,y,z], insert point 1 gives [x,a,t,y,z]
        // and highlight 1..2.
        int whereToInsert = allowPrefix ? Random.Range(0, rack.Count + 1) : 0;
        for (int i = 0; i < rack.Count; i++) {
            string value = rack[i];
            if (i < whereToInsert) {
                extraRackTiles.Insert(i, value);
            }
            else {
                extraRackTiles.Add(value);
            }
        }

        List<bool> foundInOrder = new List<bool>{ false, false, false, false, false, false, false};

        // This works with a fixed seven-slot rack. Each arranged letter claims the first unclaimed
        // slot in `Rack.Letters` holding that letter, so duplicate letters map to distinct slots.
        for (int i = 0; i < 7; i++) {
            player.Rack.DisplayRackPosition[i] = -1;
        }
        for (int j = 0; j < extraRackTiles.Count; j++) {
            string letter = extraRackTiles[j];
            int aLetter = -1;
            for (int i = 0; i < 7; i++) {
                if (player.Rack.DisplayRackPosition[i] == -1 && player.Rack.Letters[i] == letter) {
                    aLetter = i;
                    break;
                }
            }
            player.Rack.DisplayRackPosition[aLetter] = j;

        }

        // The range is inclusive: the start is the insert point and the end is the start plus the
        // block length minus one.
        player.Rack.HighlightRange = new System.Tuple<int, int>(whereToInsert, whereToInsert + option.placedIndexes.Count - 1);


        return true;
    }

    /// <summary>
    /// Decides the best set of options from a list of MoveOptions
    /// </summary>
    /// <param name="allOptions">The different options to choose from</param> 
    /// <param name="n">How many options to choose from</param> 
    /// <param name="neededLetters">The minimum number of proposed Tiles</param> 
    public static List<MoveOption> bestNOptions(List<MoveOption> allOptions, int n, int neededLetters) {
        // `options` stays sorted by descending points, and `words` holds the single kept option
        // per word. Once the list is full, a new option is merged only if it outscores the last
        // entry, and the list is then trimmed back to `n`.
        List<MoveOption> options = new List<MoveOption>();
        Dictionary<string, MoveOption> words = new Dictionary<string, MoveOption>();
        foreach (var option in allOptions) {
            if (option.placedIndexes.Count < neededLetters) {
                continue;
            }
            if (options.Count < n) {
                MergeIn(ref options, ref words, option);
            }
            else if (options[n-1].points < option.points) {
                MergeIn(ref options, ref words, option);
            }


            while (options.Count > n) {
                words.Remove(options[n].word);
                options.RemoveAt(n);
            }
        }
        return options;
    }
    
    /// <summary>
    /// helper function to add a new MoveOption to the existing set
    /// </summary>
    /// <param name="options">The existing set of options</param> 
    /// <param name="words">The words that are keys</param> 
    /// <param name="option">The option to add</param> 
    static void MergeIn(ref List<MoveOption> options, ref Dictionary<string, MoveOption> words, MoveOption option) {
        // A repeated word replaces the kept one only with strictly more points; otherwise the
        // newcomer is dropped.
        if (words.ContainsKey(option.word)) {
            if (words[option.word].points < option.points) {
                options.Remove(words[option.word]);
                words.Remove(option.word);
            }
            else {
                return;
            }
        }

        // Inserts before the first entry with fewer points, so an equal-scored newcomer lands
        // after the options already kept.
        for (int i = 0; i < options.Count; i++) {
            if (options[i].points < option.points) {
                options.Insert(i, option);
                words[option.word] = option;
                return;
            }
        }
        options.Add(option);
        words[option.word] = option;
    }
}
