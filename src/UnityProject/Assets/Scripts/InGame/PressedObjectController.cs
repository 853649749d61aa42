using UnityEngine;

// Shows a button held down (the options button while its popup is open): it swaps the button's pressed and unpressed
// looks.
public class PressedObjectController : MonoBehaviour
{
    [SerializeField] private GameObject pressedState;
    [SerializeField] private GameObject unpressedState;

    public void OnPressed()
    {
        pressedState.SetActive(true);
        unpressedState.SetActive(false);
    }

    public void OnUnpressed()
    {
        pressedState.SetActive(false);
        unpressedState.SetActive(true);
    }
}
