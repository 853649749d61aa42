/*
 * Grid for choosing the replacement letter of a TrueSwapPower. Init shows the letter being swapped
 * and its score, then rebuilds one cell for each letter in the initial bag distribution. Clicks
 * are wired only on cells whose letter differs from the swapped one and is still in the current
 * game's bag. Only one cell is highlighted at a time, and OnMorph writes the chosen letter into
 * the power and advances it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrueSwapSelectLetterContainer : MonoBehaviour
{
    [SerializeField] SwapFreeUILetter uiLetterPrefab;
    [SerializeField] Transform container;

    [SerializeField] Text letter;
    [SerializeField] Text letterScore;

    List<GameObject> currentLettersGO = new List<GameObject>();
    TrueSwapPower champPower;

    SwapFreeUILetter currentSelectedLetter;

    public void Init(TrueSwapPower _champPower)
    {
        champPower = _champPower;
        letter.text = _champPower.letterToSwap;
        letterScore.text = GameManager.Instance.designInformation.GetLetterScore(letter.text).ToString();

        Clear();

        // Iterates over a copy of the design distribution list.
        List<LetterDistribution> tmpLetters = new List<LetterDistribution>(GameManager.Instance.designInformation.initialBagDistribution);

        foreach (LetterDistribution tmpLetter in tmpLetters)
        {
            // An entry that is a single space is skipped, so it never becomes a cell.
            if (tmpLetter.letter == " ") continue;

            SwapFreeUILetter tmpUILetter = Instantiate(uiLetterPrefab);

            bool tmpAvailable = IsLetterAvailable(letter.text, tmpLetter.letter);

            if(tmpLetter.letter == _champPower.letterToSwap)
            {
                tmpAvailable = false;
            }

            tmpUILetter.InitWithLetter(tmpLetter.letter,
                GameManager.Instance.designInformation.GetLetterScore(tmpLetter.letter).ToString(), tmpAvailable);
            tmpUILetter.transform.SetParent(container, false);

            // Unavailable cells still appear, in the unavailable colour, but get no click handler,
            // so they can't be selected.
            if (tmpAvailable)
            {
                tmpUILetter.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Clearing the previous highlight first keeps at most one cell selected.
                    if(currentSelectedLetter != null)
                    {
                        currentSelectedLetter.DeselectLetter();
                    }
                    currentSelectedLetter = tmpUILetter;
                    currentSelectedLetter.SelectLetter();
                });
            }
            
            currentLettersGO.Add(tmpUILetter.gameObject);
        }
    }

    private bool IsLetterAvailable(string _selectedLetter, string _letter)
    {
        if (_selectedLetter == _letter)
        {
            return false;
        }
        
        return GameManager.Instance.userData.currentPlayingGame.LetterBag.IsLetterInBag(_letter);
    }

    void Clear()
    {
        for (int i = 0; i < currentLettersGO.Count; i++)
        {
            Destroy(currentLettersGO[i].gameObject);
        }
        currentLettersGO.Clear();
    }

    public void OnMorph()
    {
        // If no cell is selected, the power is left at its current step.
        if(currentSelectedLetter != null)
        {
            champPower.letterToSwapWith = currentSelectedLetter.letter.text;
            champPower.NextStep();
        }
    }

    public void Cancel()
    {
        champPower.PreviousStep();
    }
}
