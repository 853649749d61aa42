/*
 * Row of rack tiles for the first stage of a swap power. Open rebuilds one button per given
 * letter. Clicking a tile makes it the only selected one and reports its index and letter to the
 * caller's callback, and clicking the selected tile again deselects it. OnSwap advances the power
 * only while a tile is selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrueSwapTileContainer : MonoBehaviour
{
    [SerializeField] Transform lettersContainer;
    [SerializeField] TrueSwapUITile letterTilePrefab;

    List<GameObject> letterList = new List<GameObject>();

    ChampPower champPowerRef;
    TrueSwapUITile currentSelectedLetter = null;

    public void Open(ChampPower _champPower, List<string> _currentLetters, Action<int, string> _onLetterPressed)
    {
        // Only the first power passed in is stored, and later Open calls reuse it.
        if (champPowerRef == null)
        {
            champPowerRef = _champPower;
        }

        Clear();

        for (int i = 0; i < _currentLetters.Count; i++)
        {
            TrueSwapUITile tmpTile = Instantiate(letterTilePrefab);

            string letter = _currentLetters[i];
            // This copy is made on each pass of the loop so that each handler reports its own slot
            // and letter.
            int index = i;

            tmpTile.InitWithLetter(letter);
            tmpTile.transform.SetParent(lettersContainer, false);
            tmpTile.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Deselecting does not call the callback, so the caller keeps the last index and
                // letter it was given.
                if(currentSelectedLetter == tmpTile)
                {
                    currentSelectedLetter.UnselectLetter();
                    currentSelectedLetter = null;
                }
                else
                {
                    if(currentSelectedLetter != null)
                    {
                        currentSelectedLetter.UnselectLetter();
                    }
                    _onLetterPressed(index, letter);
                    tmpTile.SelectLetter();
                    currentSelectedLetter = tmpTile;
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
    }

    /// <summary>
    /// Closes through the UI manager by popup id rather than by this component's reference.
    /// </summary>
    public void OnCancel()
    {
        UIManager.Instance.ClosePopup(MenuPopups.TrueSwapPowerPopup);
    }

    public void OnSwap()
    {
        if (currentSelectedLetter != null)
        {
            champPowerRef.NextStep();
        }
    }
}
