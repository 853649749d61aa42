using UnityEngine;
using UnityEngine.UI;

// The player's feedback (the in-game options' Feedback button): what they write and their email, sent to the game's
// server with their name and the game they are in.
public class FeedbackPopup : MonoBehaviour
{
    [SerializeField]
    private InputField feedbackField;
    [SerializeField]
    private InputField emailField;

    public void OnSend()
    {
        var userData = GameManager.Instance.userData;
        FirebaseFunctionsManager.SubmitFeedback(userData.User.UserName, emailField.text, feedbackField.text, userData.currentPlayingGame.GameId);
        Close();
    }

    public void Close()
    {
        UIManager.Instance.Close(this);
    }
}
