/*
 * Tile button in the swap popup that shows one letter and marks selection by showing or hiding an
 * overlay image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwapUITile : MonoBehaviour
{
    [SerializeField] Text tileLetter;
    [SerializeField] Image selectedSprite;

    public void InitWithLetter(string _letter)
    {
        tileLetter.text = _letter;
    }

    public void SelectLetter()
    {
        selectedSprite.gameObject.SetActive(true);
    }

    public void UnselectLetter()
    {
        selectedSprite.gameObject.SetActive(false);
    }
}
