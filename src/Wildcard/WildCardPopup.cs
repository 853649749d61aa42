/*
 * Runs a popup that walks a champion power through its steps: opening stores the power and shows
 * the background with the intro panel, and while a power is held each frame forwards to its
 * UpdateStep. UseIt advances the power, Cancel steps it back and closes, and picking a rack tile
 * turns on rack highlighting in an active in-game page.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class WildCardPopup : MonoBehaviour
{
    [SerializeField]
    private GameObject background;
    [SerializeField]
    private GameObject rackTileSelectContainer;
    [SerializeField]
    private GameObject confimartionContainer;
    [SerializeField]
    private Text confirmationText;
    [SerializeField]
    private GameObject introContainer;

    private ChampPower champPower;

    public void OpenPopup(ChampPower _power)
    {
        champPower = _power;

        background.SetActive(true);
        this.GoToIntro();
    }

    public void ClosePopup()
    {
        background.SetActive(false);
        champPower = null;

        UIManager.Instance.Close(this);
    }   

    public void GoToSelectRackTile()
    {
        UIManager.Instance.DoIfActive<InGamePage>(delegate(InGamePage page)
        {
            page.SetRackHighlightActive(true);
        });
        confimartionContainer.SetActive(false);
    }

    public void GoToConfirmation(string _letter)
    {
        confimartionContainer.SetActive(true);
        introContainer.SetActive(false);

        // For a letter "e" this reads "Change the E tile?".
        confirmationText.text = "Change the " + _letter.ToUpper() + " tile?";
    }

    public void GoToIntro()
    {
        confimartionContainer.SetActive(false);
        introContainer.SetActive(true);
    }

    public void Update()
    {
        if(champPower != null)
        {
            this.champPower.UpdateStep();
        }
    }

    public void UseIt()
    {
        this.champPower.NextStep();
    }

    public void Cancel()
    {
        // Stepping back must come first, since ClosePopup clears champPower.
        this.champPower.PreviousStep();
        this.ClosePopup();
    }
}
