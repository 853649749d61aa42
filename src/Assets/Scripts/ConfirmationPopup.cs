/*
 * Shows a yes/no dialog. Open fills in the texts and stores two callbacks. Confirm or Cancel then
 * runs the matching callback before asking UIManager to close the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationPopup : MonoBehaviour
{
    [SerializeField] private GameObject background;
    [SerializeField] private Text title;
    [SerializeField] private Text info;
    [SerializeField] private GameObject okButton;
    [SerializeField] private GameObject cancelButton;
    [SerializeField] private Text okButtonText;
    [SerializeField] private Text cancelButtonText;

    /// <summary>
    /// Both are kept from the last Open call and either may be null; a null callback means its
    /// button only closes the popup.
    /// </summary>
    private Action onSuccess;
    private Action onCancel;

    public void Open(string _title, string _info, Action _onSuccess, Action _onCancel, string _okButtonText = null, string _cancelButtonText = null)
    {
        background.SetActive(true);

        title.text = _title;
        info.text = _info;

        onSuccess = _onSuccess;
        onCancel = _onCancel;
        // Null or empty labels leave the button text unchanged, so a label set by an earlier Open
        // call stays in place.
        if (!string.IsNullOrEmpty(_okButtonText))
        {
            okButtonText.text = _okButtonText;
        }
        if (!string.IsNullOrEmpty(_cancelButtonText))
        {
            cancelButtonText.text = _cancelButtonText;
        }
    }

    public void Confirm()
    {
        if (onSuccess != null)
        {
            onSuccess();
        }
        Close();
    }

    public void Cancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }
        Close();
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }
}
