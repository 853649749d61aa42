/*
 * Keeps the Text or TextMeshProUGUI on the same object in a modified form: upper- or lower-cased
 * if enabled, and cut to maxLength characters. Start applies the change once. LateUpdate applies
 * it again whenever the component's text differs from the last value written, so text that other
 * scripts set during the frame is reformatted before rendering.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModifyText : MonoBehaviour
{
    public bool caseModificationEnabled;
    public CaseModification caseModification;
    public bool truncationEnabled;
    public Truncation truncation;
    public int maxLength;

    /// <summary>
    /// The last string this script wrote; LateUpdate compares against it to notice outside changes
    /// without redoing unchanged text.
    /// </summary>
    private string lastValue;
    private Text textObject = null;
    private TextMeshProUGUI textObjectPro = null;

    private void Start()
    {
        textObject = GetComponent<Text>();
        if (textObject != null)
        {
            lastValue = DoModification(textObject.text);
            textObject.text = lastValue;
        }
        textObjectPro = GetComponent<TextMeshProUGUI>();
        if (textObjectPro != null)
        {
            lastValue = DoModification(textObjectPro.text);
            textObjectPro.text = lastValue;
        }
    }

    string DoModification(string input)
    {
        string result = input;

        if(caseModificationEnabled == true)
        {
            switch(caseModification)
            {
                case CaseModification.ForceUpperCase:
                    result = result.ToUpper();
                    break;
                case CaseModification.ForceLowerCase:
                    result = result.ToLower();
                    break;
            }
        }

        if(truncationEnabled == true)
        {
            switch(truncation)
            {
                // With maxLength 5, "CHAMPION" becomes "CHAMP".
                case Truncation.Truncate:
                    if(result.Length > maxLength)
                    {
                        result = result.Substring(0, maxLength);
                    }
                    break;
                // The ellipsis takes one of the maxLength places, so text exactly maxLength long
                // is also cut: with maxLength 5, "HELLO" becomes "HELL…".
                case Truncation.Elipses:
                    if (result.Length > maxLength - 1)
                    {
                        result = result.Substring(0, maxLength - 1) + "…";
                    }
                    break;
            }
        }

        return result;
    }

    private void LateUpdate()
    {
        // The modified result becomes lastValue, so the next frame leaves it alone unless the text
        // is replaced again.
        if (textObject != null && textObject.text != lastValue)
        {
            lastValue = DoModification(textObject.text);
            textObject.text = lastValue;
        }
        if (textObjectPro != null && textObjectPro.text != lastValue)
        {
            lastValue = DoModification(textObjectPro.text);
            textObjectPro.text = lastValue;
        }
    }
}
