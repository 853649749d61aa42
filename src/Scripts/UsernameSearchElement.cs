/*
 * OnSearchButton lower-cases the typed name and stops early on empty input or on an existing game
 * with that name, before any server call. Otherwise it shows a spinner and asks the save state
 * manager for the profile; both callbacks close the spinner first. A found profile that is not the
 * user's own hides this box, passes the player to the event manager and opens the lobby page.
 */
using UnityEngine;
using UnityEngine.UI;

// The games list's "play by username" box: finds the player with that username and goes to the lobby against them.
public class UsernameSearchElement : MonoBehaviour
{
    [SerializeField]
    private InputField usernameField;

    public void Show()
    {
        // Each opening clears the earlier search text.
        usernameField.text = string.Empty;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnSearchButton()
    {
        // Lowering comes before the checks, so "Bob" is searched and compared as "bob".
        string username = usernameField.text.ToLower();
        if (string.IsNullOrEmpty(username))
        {
            return;
        }

        User user = GameManager.Instance.userData.User;
        AnalyticsManager.Instance.TrackUserNameSearched(user, username);

        if (GameManager.Instance.userData.HasActiveGameAgainstUserName(username))
        {
            UIManager.Instance.OpenInformationPopup("Already playing!", "You already have a game with " + username + ".", false);
            return;
        }

        UIManager.ShowSpinner();
        GameManager.Instance.saveStateManager.GetUserProfileByName(username, (string _response) =>
        {
            UIManager.CloseSpinner();
            // A null response means no user has that name.
            if (_response == null)
            {
                UIManager.Instance.OpenInformationPopup("Not found!", "No user with that name!", false);
                return;
            }

            WordsUser lobbyPlayer = new WordsUser(_response);
            // Ids are compared, not names, to refuse a game against oneself.
            if (lobbyPlayer.userId == user.UserId)
            {
                UIManager.Instance.OpenInformationPopup("That's you!", "Enter the username of another player.", false);
                return;
            }

            Hide();
            GameManager.Instance.eventManager.OnLobbyPlayerChecked(lobbyPlayer, GameStartMode.Unknown);
            UIManager.Instance.ShowPage(MenuPages.LobbyPage, false);
        },
        (string _response) =>
        {
            UIManager.CloseSpinner();
            // The failure text from the lookup is shown as the popup's message.
            UIManager.Instance.OpenInformationPopup("Search failed!", _response, true);
        });
    }
}
