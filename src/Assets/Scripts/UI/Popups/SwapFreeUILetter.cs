/*
 * One selectable letter cell that shows a letter and its score, tints the letter by availability
 * and tints the background when selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwapFreeUILetter : MonoBehaviour
{
    [SerializeField] Color availableColor;
    [SerializeField] Color unavailableColor;
    [SerializeField] Color selectedColor;

    public Text letter;
    [SerializeField] Text score;
    [SerializeField] Image background;

    public void InitWithLetter(string _letter, string _score, bool _isAvailable)
    {
        letter.text = _letter;
        score.text = _score;

        letter.color = _isAvailable ? availableColor : unavailableColor;
    }

    public void SelectLetter()
    {
        background.color = selectedColor;
    }

    public void DeselectLetter()
    {
        // The background is fully transparent, so a deselected cell shows no highlight.
        background.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
    }
}
