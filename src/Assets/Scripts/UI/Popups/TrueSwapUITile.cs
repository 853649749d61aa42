/*
 * Tile button in the swap-power rack row that shows one letter and marks selection by tinting its
 * image with one of two configured colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrueSwapUITile : MonoBehaviour
{
    [SerializeField] Text tileLetter;
    [SerializeField] Image tileImg;
    [SerializeField] Color selectColor;
    [SerializeField] Color unselectedColor;

    public void InitWithLetter(string _letter)
    {
        tileLetter.text = _letter;
    }

    public void SelectLetter()
    {
        tileImg.color = selectColor;
    }

    public void UnselectLetter()
    {
        tileImg.color = unselectedColor;
    }
}
