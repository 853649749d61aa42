/*
 * Builds a picker popup by instantiating one GenericPickerCell per name under cellHolder, and each
 * cell forwards its tapped text to the caller's callback. Enum types can be listed directly by the
 * names of their values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GenericPickerPopup : MonoBehaviour
{
    [SerializeField]
    private Text title;
    [SerializeField]
    private GenericPickerCell cellPrefab;
    [SerializeField]
    private GameObject cellHolder;

    public void InitializeEnum<T>(Action<string> tapCallback)
    {
        // Non-enum types are ignored without error, so the popup gets no cells.
        if (!typeof(T).IsEnum) { return; }

        Array enumNames = Enum.GetValues(typeof(T));

        List<string> arrayNames = new List<string>();

        foreach (object name in enumNames)
        {
            arrayNames.Add(name.ToString());
        }

        Initialize(arrayNames, tapCallback);
    }

    public void Initialize(List<string> names, Action<string> tapCallback)
    {
        foreach (string name in names)
        {
            GenericPickerCell cell = Instantiate(cellPrefab);
            cell.Initialize(name);
            cell.TapCallback = (string res) =>
            {
                tapCallback(res);
            };

            // Passing false keeps the prefab's local position and scale, so the holder's layout
            // places the cell. Repeated calls add more cells and do not remove earlier ones.
            cell.transform.SetParent(cellHolder.transform, false);
        }
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }
}
