/*
 * Keeps a lazily created singleton that answers word-validity queries against sets of strings
 * loaded from text resources. The resources are "Prefixes-N" and "Suffixes-N" for each length N
 * from 0 to 15, plus a separate "ShortList". The first access to Instance starts LoadDictionary as
 * a coroutine on UIManager, which fills every slot in the background. A lookup that reaches a slot
 * not yet loaded loads it on the spot, so answers do not depend on the coroutine having finished.
 * A missing resource becomes an empty set, and lookups against it return false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DictionaryWordCheck
{
    private HashSet<string> dictionarySet;
    private Dictionary<int, HashSet<string>> dictionaryPrefixesByLengthSet;
    private Dictionary<int, HashSet<string>> dictionarySuffixesByLengthSet;
    public BoardWord boardIncorrectWord;
    private HashSet<string> shortList;


    static DictionaryWordCheck instance = null;
    public static DictionaryError dictionaryError { get; private set; }
    public static string incorrectWord { get; private set; }

    /// <summary>
    /// Creating the instance needs UIManager.Instance to exist, because the loading coroutine runs
    /// on it.
    /// </summary>
    public static DictionaryWordCheck Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new DictionaryWordCheck();
                instance.IsInitialzed = false;

                // Unity runs a coroutine synchronously up to its first yield, so the slot tables
                // exist and IsInitialzed is already true when this getter returns.
                UIManager.Instance.StartCoroutine(instance.LoadDictionary());
            }
            return instance;
        }
    }

    /// <summary>
    /// True once the slot tables exist, not once every set is loaded; unloaded slots are still
    /// filled on demand.
    /// </summary>
    public bool IsInitialzed { get; private set; }

    public IEnumerator LoadDictionary()
    {
        dictionaryPrefixesByLengthSet = new Dictionary<int, HashSet<string>>();
        dictionarySuffixesByLengthSet = new Dictionary<int, HashSet<string>>();

        // Keys 0 through 15 give 16 slots per table, where null means not loaded yet. A length
        // outside this range has no key, and the indexer in the lookup methods throws.
        for (int i = 0; i <= 15; i++)
        {
            dictionaryPrefixesByLengthSet[i] = null;
            dictionarySuffixesByLengthSet[i] = null;
        }

        IsInitialzed = true;

        // Bulk loading starts only after five end-of-frame waits; lookups made in the meantime
        // load their own slot.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        var lastFrameTime = Time.realtimeSinceStartup;

        for (int i = 0; i <= 15; i++)
        {
            // Prefixes
            if (dictionaryPrefixesByLengthSet[i] == null)
            {
                TextAsset prefixesDictionary = (Resources.Load("Prefixes-" + i) as TextAsset);
                if (prefixesDictionary != null)
                {
                    dictionaryPrefixesByLengthSet[i] = new HashSet<string>(prefixesDictionary.text.Split('\n'));
                }
                else
                {
                    dictionaryPrefixesByLengthSet[i] = new HashSet<string>();
                }
            }

            // Suffixes
            if (dictionarySuffixesByLengthSet[i] == null)
            {
                TextAsset suffixesDictionary = (Resources.Load("Suffixes-" + i) as TextAsset);
                if (suffixesDictionary != null)
                {
                    dictionarySuffixesByLengthSet[i] = new HashSet<string>(suffixesDictionary.text.Split('\n'));
                }
                else
                {
                    dictionarySuffixesByLengthSet[i] = new HashSet<string>();
                }
            }
            // Time-slices the load, for example if lengths 0 to 4 take 0.12 seconds of real time,
            // the loop yields one frame after length 4 and resets the clock.
            if (Time.realtimeSinceStartup - lastFrameTime > 0.1f)
            {
                lastFrameTime = Time.realtimeSinceStartup;
                yield return new WaitForEndOfFrame();
            }
        }
    }

    public bool IsValidWord(string _word)
    {
        // Lowercases first; a word is valid when it appears in the prefix set of its own length.
        var word = _word.ToLower();

        return IsValidPrefixLower(word, word.Length);
    }

    /// <summary>
    /// The caller must pass an already lowercase word; the ref argument is only read.
    /// </summary>
    public bool IsValidWordLower(ref string _word)
    {
        return IsValidPrefixLower(_word, _word.Length);
    }

    /// <summary>
    /// The length argument selects which set is searched, so it must be between 0 and 15, and a
    /// match is only possible when it equals the prefix's length.
    /// </summary>
    public bool IsValidPrefixLower(string _prefix, int length)
    {
        // Demand load if not already loaded
        if (dictionaryPrefixesByLengthSet[length] == null)
        {
            TextAsset dictionary = (Resources.Load("Prefixes-" + length) as TextAsset);
            if (dictionary != null)
            {
                dictionaryPrefixesByLengthSet[length] = new HashSet<string>(dictionary.text.Split('\n'));
            }
            else
            {
                dictionaryPrefixesByLengthSet[length] = new HashSet<string>();
            }
        }

        return dictionaryPrefixesByLengthSet[length].Contains(_prefix);
    }

    public bool IsValidSuffixLower(string _suffix, int length)
    {
        // Demand load if not already loaded
        if (dictionarySuffixesByLengthSet[length] == null)
        {
            TextAsset dictionary = (Resources.Load("Suffixes-" + length) as TextAsset);
            if (dictionary != null)
            {
                dictionarySuffixesByLengthSet[length] = new HashSet<string>(dictionary.text.Split('\n'));
            }
            else
            {
                dictionarySuffixesByLengthSet[length] = new HashSet<string>();
            }
        }

        return dictionarySuffixesByLengthSet[length].Contains(_suffix);
    }

    /// <summary>
    /// Loaded on first call, independently of the coroutine; the input is lowercased before the
    /// lookup.
    /// </summary>
    public bool IsInShortList(string word)
    {
        if (shortList == null)
        {
            TextAsset dictionary = (Resources.Load("ShortList") as TextAsset);
            if (dictionary != null)
            {
                shortList = new HashSet<string>(dictionary.text.Split('\n'));
            }
            else
            {
                shortList = new HashSet<string>();
            }
        }

        return shortList.Contains(word.ToLower());
    }
}
