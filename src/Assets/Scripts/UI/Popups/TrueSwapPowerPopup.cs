/*
 * Popup for a two-stage swap power: one container picks a rack letter and the other picks its
 * replacement. Opening stores the power, shows the description only if a text field is assigned,
 * and starts with both containers hidden. The GoTo methods then show one container at a time and
 * set it up with the stored power.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrueSwapPowerPopup : MonoBehaviour
{
    [SerializeField] private GameObject background;
    [SerializeField] private TrueSwapTileContainer trueSwapTileContainer;
    [SerializeField] private TrueSwapSelectLetterContainer trueSwapSelectLetterContainer;
    [SerializeField] private Text description;

    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;
        if(description != null)
        {
            description.text = _power.Description;
        }

        background.SetActive(true);

        GoToSwapFreeStart();
    }

    public void ClosePopup()
    {
        background.SetActive(false);
    }

    public void GoToSwapFreeStart()
    {
        trueSwapTileContainer.gameObject.SetActive(false);
        trueSwapSelectLetterContainer.gameObject.SetActive(false);
    }

    public void GoToFreeTileContainer(List<string> _currentLetters, Action<int, string> _onLetterPressed)
    {
        trueSwapTileContainer.gameObject.SetActive(true);
        trueSwapSelectLetterContainer.gameObject.SetActive(false);

        trueSwapTileContainer.Open(champPower, _currentLetters, _onLetterPressed);
    }

    public void GoToLettterContainer()
    {
        trueSwapTileContainer.gameObject.SetActive(false);
        trueSwapSelectLetterContainer.gameObject.SetActive(true);

        // The letter container needs the power as a TrueSwapPower, and a power of any other type
        // reaches it as null.
        trueSwapSelectLetterContainer.Init(champPower as TrueSwapPower);
    }

    public void UseIt()
    {
        champPower.NextStep();
    }

    public void Cancel()
    {
        champPower.PreviousStep();
        ClosePopup();
    }
}
