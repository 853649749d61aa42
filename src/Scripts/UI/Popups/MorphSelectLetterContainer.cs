/*
 * Lets the player pick a replacement letter for the tile chosen by a morph-letter power. Init
 * shows the selected tile's letter and score, then builds one button per letter in the initial bag
 * distribution, with click handlers only on letters that IsLetterAvailable accepts. Clicking a
 * letter moves the single selection to it. OnMorph writes the chosen letter back to the power and
 * advances it. IsLetterAvailable reads the power's row and column word data, so Init must set the
 * power before building the buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MorphSelectLetterContainer : MonoBehaviour
{
    [SerializeField]
    private SwapFreeUILetter uiLetterPrefab;
    [SerializeField]
    private Transform container;

    [SerializeField]
    private Text letter;
    [SerializeField]
    private Text letterScore;

    private MorphLetter champPower;
    /// <summary>
    /// Every letter button built by the last Init, kept so that Clear can destroy them before a
    /// rebuild.
    /// </summary>
    private List<GameObject> currentLettersGO = new List<GameObject>();
    /// <summary>
    /// Only one letter is selected at a time; the click handler deselects the previous one first.
    /// </summary>
    private SwapFreeUILetter currentSelectedLetter;
    
    public void Init(MorphLetter _champPower)
    {
        champPower = _champPower;
        letter.text = _champPower.selectedTile.Letter;
        letterScore.text = GameManager.Instance.designInformation.GetLetterScore(letter.text).ToString();

        Clear();
        List<LetterDistribution> list = new List<LetterDistribution>(GameManager.Instance.designInformation.initialBagDistribution);

        foreach (LetterDistribution p in list)
        {
            SwapFreeUILetter tmpUILetter = Instantiate(uiLetterPrefab);
            bool isAvailable = IsLetterAvailable(letter.text, p.letter);
            tmpUILetter.InitWithLetter(p.letter, GameManager.Instance.designInformation.GetLetterScore(p.letter).ToString(), isAvailable);
            tmpUILetter.transform.SetParent(container, false);

            if (isAvailable)
            {
                // tmpUILetter is declared inside the loop, so each lambda captures its own button.
                tmpUILetter.GetComponent<Button>().onClick.AddListener(() => { if (currentSelectedLetter != null) { currentSelectedLetter.DeselectLetter(); } currentSelectedLetter = tmpUILetter; currentSelectedLetter.SelectLetter(); });
            }
            // Unavailable letters are still shown, just without a click handler, and are tracked
            // for Clear.
            currentLettersGO.Add(tmpUILetter.gameObject);
        }

    }
    /// <summary>
    /// Accepts a letter only if it differs from the tile's letter, is still in the current game's
    /// bag, and keeps each crossing word of more than one letter in the dictionary.
    /// </summary>
    private bool IsLetterAvailable(string _selectedLetter, string _letter)
    {
        //you cannot morph this into the same letter selected
        if(_selectedLetter == _letter)
        {
            return false;
        }
        
        //you can only swap in letters currently in your bag
        if(!GameManager.Instance.userData.currentPlayingGame.LetterBag.IsLetterInBag(_letter))
        {
            return false;
        }

        string newWord;
        bool isRowWordValid = true;

        // An index of -1 means there is no row word. For example, with rowWord "CAT", rowIndex 1
        // and letter "O", Remove gives "CT" and Insert gives "COT", which is then checked.
        if (champPower.rowIndex != -1 && champPower.rowWord.word.Length > 1)
        {
            newWord = champPower.rowWord.word.Remove(champPower.rowIndex, 1);
            newWord = newWord.Insert(champPower.rowIndex, _letter);
            isRowWordValid = BoardMechanic.Instance.dictionaryWordCheck.IsValidWord(newWord);
        }

        bool isColumnWordValid = true;
        // The same check as for the row, applied to the column word at columnIndex.
        if (champPower.columnIndex != -1 && champPower.columnWord.word.Length > 1)
        {
            
            newWord = champPower.columnWord.word.Remove(champPower.columnIndex, 1);
            newWord = newWord.Insert(champPower.columnIndex, _letter);
            isColumnWordValid = BoardMechanic.Instance.dictionaryWordCheck.IsValidWord(newWord);
        }

        // A direction with no word, or a word of one letter, counts as valid.
        return isRowWordValid && isColumnWordValid;
    }

    private void Clear()
    {
        for (int i = 0; i < currentLettersGO.Count; i++)
        {
            Destroy(currentLettersGO[i].gameObject);
        }
        currentLettersGO.Clear();
    }

    public void OnMorph()
    {
        // Does nothing until a letter has been picked.
        if(currentSelectedLetter != null)
        {
            champPower.letterToMorphWith = currentSelectedLetter.letter.text;
            champPower.NextStep();
        }
    }
}
