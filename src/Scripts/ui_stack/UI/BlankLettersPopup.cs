using System.Collections.Generic;
using UnityEngine;

// The choice of the letter a blank tile dropped on the board stands for: a button per letter (UILetter), whose
// press gives the tile its letter and closes the popup.
public class BlankLettersPopup : MonoBehaviour
{
    [SerializeField] private Transform lettersContainer;
    [SerializeField] private UILetter letterPrefab;

    private List<GameObject> letterList = new List<GameObject>();

    public void Open(LetterTile letterTile)
    {
        // Clearing first means reopening without closing replaces the buttons instead of adding a
        // second set.
        Clear();
        // 'a' through 'z' inclusive gives 26 lowercase buttons in alphabetical order.
        for (char letter = 'a'; letter <= 'z'; letter++)
        {
            UILetter uiLetter = Instantiate(letterPrefab);
            uiLetter.Init(letter, letterTile, this);
            uiLetter.transform.SetParent(lettersContainer, false);
            letterList.Add(uiLetter.gameObject);
        }
    }

    public void CloseFromLetter()
    {
        UIManager.Instance.ClosePopup(MenuPopups.BlankLettersPopup);
    }

    void Clear()
    {
        for (int i = 0; i < letterList.Count; i++)
        {
            Destroy(letterList[i]);
        }
        letterList.Clear();
    }
}
