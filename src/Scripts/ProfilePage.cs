/*
 * Open must run first, since every handler reads the user it stores. Renaming runs in steps:
 * OnChangeUserName validates the name and asks the save state manager for a suffix. The success
 * callback then either confirms at once when the suffix is empty, or offers the name with the
 * suffix, which AcceptSuggestedSuffix appends before ConfirmUserName. The fields userName,
 * displayName and suffix carry this state between the callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

// The player's profile and settings (the pages' settings button): name, level, and the sound effects switch. The name
// can be changed, taken as on the first page (InitialLoginPage): a name in use is answered with a free one.
public class ProfilePage : MenuPage
{
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private GameObject soundEffectsOn;
    [SerializeField]
    private GameObject soundEffectsOff;
    [SerializeField]
    private InputField usernameField;
    [SerializeField]
    private Text statusLabel;
    [SerializeField]
    private Button acceptSuggestionButton;

    private User user;
    /// <summary>
    /// userName is the lower-cased form that is checked for use; displayName keeps the case as
    /// typed.
    /// </summary>
    private string userName = string.Empty;
    private string displayName = string.Empty;
    private string suffix = string.Empty;

    public void Open(User _user)
    {
        user = _user;
        nameText.text = user.DisplayName;
        levelText.text = user.PlayerLevel.CurrentLevel.ToString();
        UpdateSoundEffects();
        ShowStatus(string.Empty, false);
    }

    public void OnSoundEffectsToggled()
    {
        user.Preferences.soundPrefEffects = !user.Preferences.soundPrefEffects;
        // SoundManager reads the preference from the current user, so the flip must come before
        // this call.
        SoundManager.Instance.UpdateSoundSettings();
        // The save is not awaited; the empty callback does nothing when it ends.
        GameManager.Instance.saveStateManager.UpdateUser(user, () => { });
        UpdateSoundEffects();
    }

    private void UpdateSoundEffects()
    {
        soundEffectsOn.SetActive(user.Preferences.soundPrefEffects);
        soundEffectsOff.SetActive(!user.Preferences.soundPrefEffects);
    }

    private void ShowStatus(string message, bool offerSuggestion)
    {
        statusLabel.text = message;
        acceptSuggestionButton.gameObject.SetActive(offerSuggestion);
    }

    public void OnChangeUserName()
    {
        // Example: typing "BobSmith" gives userName "bobsmith" and displayName "BobSmith".
        userName = usernameField.text.ToLower();
        displayName = usernameField.text;
        if (!FirebaseAuthManager.ValidateUsername(userName))
        {
            ShowStatus("Username must be between " + FirebaseAuthManager.UsernameLengthMin + " and " + FirebaseAuthManager.UsernameLengthMax + " characters.", false);
            return;
        }

        ShowStatus("Checking if name is in use", false);
        GameManager.Instance.saveStateManager.GetNeededSuffix(userName, 30, OnSuffixFoundSuccess, OnSuffixFoundFailure);
    }

    private void OnSuffixFoundSuccess(string _userName, string _suffix)
    {
        // Drops a reply for a name the player has since replaced: each OnChangeUserName overwrites
        // userName, so only the latest request's reply matches.
        if (_userName != userName)
        {
            return;
        }

        suffix = _suffix;
        // An empty suffix means the name is free, and it is taken without asking.
        if (suffix == string.Empty)
        {
            ConfirmUserName();
        }
        else
        {
            // The suggestion shows the lower-cased name, while accepting appends the suffix to the
            // typed form too.
            ShowStatus("Username already in use, how about " + _userName + suffix + "?", true);
        }
    }

    private void OnSuffixFoundFailure(string _userName, string reason)
    {
        if (_userName != userName)
        {
            return;
        }
        BLLogger.LogError("Error checking for username suffix:" + reason);
        ShowStatus("(Oh no, we had an error! Try another name?)", false);
    }

    public void AcceptSuggestedSuffix()
    {
        // Example: userName "bob", displayName "Bob" and a suffix of "7" become "bob7" and "Bob7".
        userName = userName + suffix;
        displayName = displayName + suffix;
        usernameField.text = displayName;
        ConfirmUserName();
    }

    // The server renames the account; then the user's data and the page take the new name
    private void ConfirmUserName()
    {
        UIManager.ShowSpinner();
        GameManager.Instance.saveStateManager.UpdateUserName(user, userName, displayName, () =>
        {
            UIManager.CloseSpinner();
            // Local user data changes only inside the server call's callback, so nameText then
            // shows the new DisplayName.
            GameManager.Instance.userData.UpdateUserName(userName, displayName);
            nameText.text = user.DisplayName;
            ShowStatus(string.Empty, false);
        });
    }

    public void Close()
    {
        UIManager.Instance.ShowPage(MenuPages.MainPage, false);
    }
}
