/*
 * Keeps two forms of the typed name: a lowercase one, which is checked and saved, and the typed
 * one for display. Playing as guest validates the length, then asks the save state manager whether
 * the name needs a suffix. Answers for a name that has since been edited are dropped. An empty
 * suffix confirms at once; otherwise the suggestion is offered. Confirming writes default data for
 * the Firebase user held by the current login state, then resumes that login in anonymous mode.
 * Facebook sign-in instead restarts the login state with Facebook credentials.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The first page of a new player, and the one the email pages go back to. The player picks a name and plays as a
// guest (the anonymous account LoginGameState has signed in), signs in with an email account (LoginPage), creates one
// (CreateAccountEmailPage) or signs in with Facebook.
public class InitialLoginPage : MenuPage
{
    [SerializeField] private InputField usernameField;
    [SerializeField] private Button playButton;
    [SerializeField] private GameObject statusContainer;
    [SerializeField] private Text statusLabel;
    [SerializeField] private Button acceptSuggestionButton;

    /// <summary>
    /// userName is the lowercase name used for the in-use check and saving, displayName keeps the
    /// player's casing, and suffix holds the last suffix the server suggested.
    /// </summary>
    private string userName = string.Empty;
    private string displayName = string.Empty;
    private string suffix = string.Empty;

    public override void Show()
    {
        base.Show();
        // The login shows the spinner until the player has to choose here
        UIManager.CloseSpinner();
        statusContainer.SetActive(false);
    }

    private void ShowStatus(string message, bool offerSuggestion)
    {
        statusLabel.text = message;
        statusContainer.SetActive(true);
        acceptSuggestionButton.gameObject.SetActive(offerSuggestion);
    }

    public void OnUserNameInputChanged()
    {
        // Editing the name hides any old status, so a stale "in use" message cannot stay next to a
        // new name.
        userName = usernameField.text.ToLower();
        displayName = usernameField.text;
        statusContainer.SetActive(false);
    }

    //--------------------------------------------------
    public void OnPlayAsGuest()
    {
        if (!FirebaseAuthManager.ValidateUsername(userName))
        {
            ShowStatus("Username must be between " + FirebaseAuthManager.UsernameLengthMin + " and " + FirebaseAuthManager.UsernameLengthMax + " characters.", false);
            return;
        }

        // The button stays disabled while the check runs, and both callbacks enable it again.
        playButton.interactable = false;
        ShowStatus("Checking if name is in use", false);
        GameManager.Instance.saveStateManager.GetNeededSuffix(userName, 30, OnSuffixFoundSuccess, OnSuffixFoundFailure);
    }

    private void OnSuffixFoundSuccess(string _userName, string _suffix)
    {
        playButton.interactable = true;
        // The name may have changed during the check: if the player checked "anna" and then typed
        // "annab", the answer for "anna" is ignored.
        if (_userName != userName)
        {
            return;
        }

        suffix = _suffix;
        // An empty suffix means the name is free, so it is taken without asking.
        if (suffix == string.Empty)
        {
            ConfirmUserName();
        }
        else
        {
            // For "anna" with suffix "12" the message proposes "anna12", and the accept button is
            // shown.
            ShowStatus("Username already in use, how about " + _userName + suffix + "?", true);
        }
    }

    private void OnSuffixFoundFailure(string _userName, string reason)
    {
        playButton.interactable = true;
        if (_userName != userName)
        {
            return;
        }
        BLLogger.LogError("Error checking for username suffix:" + reason);
        ShowStatus("(Oh no, we had an error! Try another name?)", false);
    }

    public void AcceptSuggestedSuffix()
    {
        // Both forms get the same suffix: typing "Anna" yields userName "anna12" and displayName
        // "Anna12".
        userName = userName + suffix;
        displayName = displayName + suffix;
        usernameField.text = displayName;
        ConfirmUserName();
    }

    // The guest account gets its name, then the login goes on with it
    private void ConfirmUserName()
    {
        // The spinner is closed again only on failure; on success the login flow goes on behind
        // it.
        UIManager.ShowSpinner();
        // The guest account is the one LoginGameState already signed in, so its Firebase user id
        // owns the new data.
        LoginGameState loginState = (LoginGameState)GameManager.Instance.stateMachine.GetCurrentState(GameStates.Login);
        GameManager.Instance.saveStateManager.SetDefaultData(loginState.firebaseUser.UserId, userName, displayName, (_response) =>
        {
            Dictionary<string, object> loginCredentials = new Dictionary<string, object>();
            // The guest keeps the anonymous auth mode, and the login resumes in that state instead
            // of restarting.
            loginCredentials[LocalSaveHandler.AUTH_MODE_KEY] = LocalSaveHandler.AUTH_MODE_ANON;
            loginState.ContinueLogin(loginCredentials);
        },
        (_response, _reason) =>
        {
            // Closing the spinner leaves the page usable, so the player can try again.
            UIManager.CloseSpinner();
            BLLogger.LogError("There was an error creating an account: " + _response);
            UIManager.Instance.OpenInformationPopup("Error", "There was an error creating an account", true);
        });
    }

    //--------------------------------------------------
    public void OnLogin()
    {
        UIManager.Instance.ShowPage(MenuPages.LoginPage);
    }

    public void OnCreateAccount()
    {
        UIManager.Instance.ShowPage(MenuPages.CreateAccountEmailPage);
    }

    // The login starts again with the Facebook credentials: the game account of that Facebook user is signed in
    public void OnFacebook()
    {
        UIManager.ShowSpinner();
        FBManager.Instance.LogIn((bool loggedIn) =>
        {
            // A Facebook login that fails or is cancelled only closes the spinner, and the page
            // stays as it was.
            if (!loggedIn)
            {
                UIManager.CloseSpinner();
                return;
            }

            Dictionary<string, object> loginCredentials = new Dictionary<string, object>();
            loginCredentials[LocalSaveHandler.AUTH_MODE_KEY] = LocalSaveHandler.AUTH_MODE_FB;
            loginCredentials[LocalSaveHandler.USER_FB_CREDS_KEY] = FBManager.Instance.Token;
            loginCredentials[LocalSaveHandler.USER_FB_ID_KEY] = FBManager.Instance.FbUserId;
            // ChangeState re-enters Login with the token and Facebook id, so the login runs again
            // for that account.
            GameManager.Instance.stateMachine.ChangeState(GameStates.Login, loginCredentials);
        });
    }
}
