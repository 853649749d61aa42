/*
 * A tappable list entry that shows a name and, when tapped, passes that displayed text to
 * TapCallback if one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GenericPickerCell : MonoBehaviour
{
    [SerializeField]
    private Text cellName;

    public Action<string> TapCallback;

    public void Initialize(string name)
    {
        cellName.text = name;
    }

    public void OnTap()
    {
        if (TapCallback != null)
        {
            TapCallback(cellName.text);
        }
    }
}
