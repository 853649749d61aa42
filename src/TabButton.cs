using UnityEngine;

// A tab of a tab bar: shows its selected or its unselected look.
public class TabButton : MonoBehaviour
{
    [SerializeField] private GameObject selectedView;
    [SerializeField] private GameObject unselectedView;

    /// <summary>
    /// Exactly one of the two views is active after this call.
    /// </summary>
    public void SetShowSelected(bool selected)
    {
        selectedView.SetActive(selected);
        unselectedView.SetActive(!selected);
    }
}
