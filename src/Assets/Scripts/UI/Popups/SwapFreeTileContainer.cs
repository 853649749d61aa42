/*
 * Shows a row of selectable letter tiles for a ChampPower step and lets the player toggle tiles,
 * then advance or back out of the power. Open rebuilds the tiles from a letter list. Each tile's
 * button reports its index and letter to the caller and flips the tile's own selection. OnSwap
 * advances the power only when at least one tile is selected, while OnCancel steps the power back
 * and closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SwapFreeTileContainer : MonoBehaviour
{
    [SerializeField] Transform lettersContainer;
    [SerializeField] SwapFreeUITile letterTilePrefab;

    List<GameObject> letterList = new List<GameObject>();

    ChampPower champPowerRef;
    List<SwapFreeUITile> currentSelectedLetters = new List<SwapFreeUITile>();

    public void Open(ChampPower _champPower, List<string> _currentLetters, Action<int, string> _onLetterPressed)
    {
        // Only the first ChampPower passed in is kept; later Open calls reuse it.
        if(champPowerRef == null)
        {
            champPowerRef = _champPower;
        }

        // Tiles from a previous Open are destroyed and the selection emptied before new ones are
        // built.
        Clear();

        for (int i = 0; i < _currentLetters.Count; i++)
        {
            SwapFreeUITile tmpTile = Instantiate(letterTilePrefab);

            string letter = _currentLetters[i];
            // Copied on each pass so every click handler reports its own tile's position, e.g. the
            // third tile always reports 2.
            int index = i;

            tmpTile.InitWithLetter(letter);
            tmpTile.transform.SetParent(lettersContainer, false);
            tmpTile.GetComponent<Button>().onClick.AddListener(() => {
                _onLetterPressed(index, letter);
                if (currentSelectedLetters.Contains(tmpTile))
                {
                    tmpTile.UnselectLetter();
                    currentSelectedLetters.Remove(tmpTile); 
                }
                else
                {
                    tmpTile.SelectLetter();
                    currentSelectedLetters.Add(tmpTile);
                }
            });

            letterList.Add(tmpTile.gameObject);
        }
    }


    void Clear()
    {
        for (int i = 0; i < letterList.Count; i++)
        {
            Destroy(letterList[i].gameObject);
        }
        letterList.Clear();
        currentSelectedLetters.Clear();
    }

    public void OnCancel()
    {
        champPowerRef.PreviousStep();
        UIManager.Instance.ClosePopup(MenuPopups.SwapFreePowerPopup);
    }

    public void OnSwap()
    {
        // With nothing selected, pressing swap does nothing and the popup stays open.
        if(currentSelectedLetters.Count > 0)
        {
            champPowerRef.NextStep();
        }
    }
}
