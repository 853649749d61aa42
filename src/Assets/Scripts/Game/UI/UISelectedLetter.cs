/*
 * Shows a letter that follows the mouse position every frame once Init is called. Nothing here
 * stops the following.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISelectedLetter : MonoBehaviour
{
    [SerializeField] private Text letter;

    private bool followTarget;

    public void Init(string _letter)
    {
        letter.text = _letter;
        followTarget = true;
    }

    private void Update()
    {
        if (followTarget)
        {
            transform.position = Input.mousePosition;
        }
    }
}
