/*
 * Runs a three-step email sign-up form (email, then password, then username), with each step in
 * its own panel that is switched on or off. Editing an earlier field clears the later fields and
 * hides their panels, so a later value never outlives a changed earlier one. The email is checked
 * through the auth manager's callback, the password is checked locally for length, and the
 * username gets a validation check and then a lookup that returns any suffix it needs. Once a free
 * name is found or a suggested suffix is accepted, the current Firebase user is linked to the
 * email credential and default save data is written. The login state then continues with the
 * stored credentials, while one shared good/bad status area reports progress and errors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Auth;

public class CreateAccountEmailPage : MenuPage
{
    [SerializeField] private InputField emailField;
    [SerializeField] private InputField passwordField;
    [SerializeField] private InputField usernameField;

    [SerializeField] private GameObject emailSelection;
    [SerializeField] private GameObject passwordSelection;
    [SerializeField] private GameObject usernameSelection;

    [SerializeField] private Button nameGoButton;

    [SerializeField] private GameObject statusGood;
    [SerializeField] private Text statusLabelGood;
    [SerializeField] private Image statusCheckmarkGood;

    [SerializeField] private GameObject statusBad;
    [SerializeField] private Text statusLabelBad;
    [SerializeField] private Button statusOkButtonBad;

    [SerializeField] private LinkTextClicker privacyPolicy;

    /// <summary>
    /// The email and password come from the lowercased field text.
    /// </summary>
    private string userEmail;
    private string userPass;
    /// <summary>
    /// userName holds the lowercased name used for lookups and saving, while displayName keeps the
    /// casing as typed, e.g. "Sam" is stored as "sam" and "Sam".
    /// </summary>
    private string userName;
    private string displayName;

    /// <summary>
    /// Holds the suffix from the last successful lookup. An empty value means the name is free, and
    /// AcceptSuggestedSuffix appends it to both name forms.
    /// </summary>
    private string suffix = string.Empty;

    //--------------------------------------------------
    public override void Show()
    {
        base.Show();
        // The link clicker's url map is refilled every time the page is shown, so later changes to
        // the design links take effect on the next show.
        this.privacyPolicy.urls["TOSLINK"] = GameManager.Instance.designInformation.tosLink;
        this.privacyPolicy.urls["PPLINK"] = GameManager.Instance.designInformation.privacyPolicyLink;
    }

    private void HideStatus()
    {
        statusBad.SetActive(false);
        statusGood.SetActive(false);
    }
    /// <summary>
    /// The good and bad status boxes are exclusive: showing one always hides the other.
    /// </summary>
    private void ShowGoodStatus(string message)
    {
        statusBad.SetActive(false);
        statusGood.SetActive(true);
        statusLabelGood.text = message;
    }

    private void ShowBadStatus(string message)
    {
        statusBad.SetActive(true);
        statusGood.SetActive(false);
        statusLabelBad.text = message;
    }

    //--------------------------------------------------
    public void OnUserAccountInputChanged()
    {
        // Changing the email invalidates everything after it, so the password and username are
        // cleared and their panels are hidden.
        HideStatus();
        userPass = string.Empty;
        passwordField.text = string.Empty;
        passwordSelection.SetActive(false);

        userName = string.Empty;
        displayName = string.Empty;
        usernameField.text = string.Empty;
        usernameSelection.SetActive (false);
        
        // This call re-reads the now empty username field, which leaves both name forms empty and
        // hides the status again.
        OnUserNameInputChanged ();
    }

    public void OnUserAccountInputEnded()
    {
        ShowGoodStatus("Checking Email...");
        statusCheckmarkGood.gameObject.SetActive(false);
        userEmail = emailField.text.ToLower();
        if (!string.IsNullOrEmpty (userEmail)) {
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.emailSignupEntered);
        }
        passwordSelection.SetActive(false);
        userPass = string.Empty;
        passwordField.text = string.Empty;
        passwordSelection.SetActive(false);

        userName = string.Empty;
        displayName = string.Empty;
        usernameField.text = string.Empty;
        usernameSelection.SetActive (false);
        
        OnUserNameInputChanged ();
        // The result arrives in a callback, and only the statuses that set show to true open the
        // password panel.
        GameManager.Instance.saveStateManager.FirebaseAuthManager.CheckEmailExists(userEmail, (AccountStatus status) =>
        {
            bool show = false;
            string errorString = string.Empty;
            switch (status)
            {
                // An empty email closes the later panels and adds no error message.
                case AccountStatus.EmptyEmail:
                    show = false;
                    break;
                case AccountStatus.AccountDoesNotExist:
                    AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.emailSignupOk);
                    show = true;
                    break;
                // Every status that points to an existing account (valid credentials, wrong
                // password, or account exists) gives the same in-use message.
                case AccountStatus.ValidCredentials:
                    AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.emailInUseSignup);
                    errorString = "An account already exists with that email address";
                    show = false;
                    break;
                case AccountStatus.IncorrectPassword:
                    AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.emailInUseSignup);
                    errorString = "An account already exists with that email address";
                    show = false;
                    break;
                case AccountStatus.AccountDoesExist:
                    AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.emailInUseSignup);
                    errorString = "An account already exists with that email address";
                    show = false;
                    break;
                case AccountStatus.MalformedEmail:
                    AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.invalidEmailSignup);
                    errorString = "Invalid email address";
                    show = false;
                    break;
                // An unknown result still lets the user continue to the password step.
                case AccountStatus.Unknown:
                    show = true;
                    break;
            }
            if (show)
            {
                passwordSelection.SetActive(true);
                HideStatus();
            }
            else
            {
                passwordSelection.SetActive(false);
                usernameSelection.SetActive(false);
                if (!string.IsNullOrEmpty(errorString))
                {
                    ShowBadStatus(errorString);
                    // The OK button stays hidden because there is no suggestion to accept for an
                    // email error.
                    statusOkButtonBad.gameObject.SetActive(false);
                }
            }
        });
    }

    public void OnUserPasswordInputChanged()
    {
        usernameField.text = string.Empty;
        userName = string.Empty;
        displayName = string.Empty;
        usernameSelection.SetActive(false);
    }

    public void OnUserPasswordInputEnded()
    {
        // The password is lowercased only for this check, and lowercasing does not change its
        // length.
        string checkPass = passwordField.text.ToLower();
        bool show = false;
        string errorString = null;
        // An empty password clears the status without an error, and because show stays false, the
        // username panel is hidden.
        if (checkPass.Length == 0)
        {
            HideStatus();
        }
        else if(checkPass.Length < 6)
        {
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.passwordSignupEntered);
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.signupInvalidPassword);

            // For example, a five-character password such as "abc12" ends up here and blocks the
            // username step.
            errorString = "Password must contain at least 6 characters";
        } 
        else
        {
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.passwordSignupEntered);
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.signupValidPassword);
            HideStatus ();
            show = true;
        }
        
        // The stored password is the lowercased text, and ConfirmUserName links the account with
        // exactly this value.
        userPass = passwordField.text.ToLower();
        // The Go button is unlocked in every branch, including after a pending name check disabled
        // it.
        nameGoButton.interactable = true; 
        if (show)
        {
            usernameSelection.SetActive(true);
        } else
        {
            userName = string.Empty;
            displayName = string.Empty;
            usernameField.text = string.Empty;
            usernameSelection.SetActive(false);
            OnUserNameInputChanged ();
            
            if (!string.IsNullOrEmpty(errorString))
            {
                ShowBadStatus(errorString);
                statusOkButtonBad.gameObject.SetActive(false);
            }
        }
    }

    public void OnUserNameInputEnded()
    {
        // The lowercased form is used for lookups, while the typed casing is kept for display.
        userName = usernameField.text.ToLower();
        displayName = usernameField.text;
    }

    //--------------------------------------------------
    private void CheckName(string _userName)
    {
        // This checks the stored userName field, not the parameter, though the only caller passes
        // that same field. A failed check shows the length rule and skips the lookup.
        if(!FirebaseAuthManager.ValidateUsername(userName))
        {
            OnInvalidName();
            return;
        }
        // The callbacks receive the looked-up name, which lets them drop replies that are out of
        // date.
        GameManager.Instance.saveStateManager.GetNeededSuffix(userName, 30, OnSuffixFoundSuccess, OnSuffixFoundFailure);
    }

    private void OnSuffixFoundSuccess(string _userName, string _suffix)
    {
        // The button is unlocked before the stale check, so an outdated reply still frees it.
        nameGoButton.interactable = true;

        // The reply is ignored if the field has changed since the request, e.g. the user asked
        // about "sam" and then typed "samuel" before the answer came.
        if (_userName != usernameField.text.ToLower())
        {
            return;
        }

        suffix = _suffix;
        // An empty suffix means the name is free, so account creation starts right away.
        if (suffix == string.Empty)
        {
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.userNameAvailableEmail);
            ConfirmUserName ();
        } else
        {
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.userNameInUseEmail);
            ShowBadStatus("Username already in use, how about " + _userName + suffix + "?");
            // The OK button is shown only here, where there is a suggested name to accept.
            statusOkButtonBad.gameObject.SetActive(true);
        }
    }

    public void AcceptSuggestedSuffix()
    {
        AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.acceptUsernameSuffixEmail);
        // The suffix is appended to both name forms, and the field shows the display form so it
        // matches what gets saved.
        userName = userName + suffix;
        displayName = displayName + suffix;
        usernameField.text = displayName;
        ConfirmUserName();
    }

    private void OnSuffixFoundFailure(string _userName, string reason)
    {
        nameGoButton.interactable = true;

        // This uses the same stale-reply check as the success path.
        if (_userName != usernameField.text.ToLower())
        {
            return;
        }
        BLLogger.LogError("Error checking for username suffix:" + reason);
        ShowBadStatus("(Oh no, we had an error! Try another name?)");
        statusOkButtonBad.gameObject.SetActive(false);
    }

    private void OnInvalidName()
    {
        nameGoButton.interactable = true;
        // The message takes its limits from the auth manager, so it stays in line with
        // ValidateUsername.
        int min = FirebaseAuthManager.UsernameLengthMin;
        int max = FirebaseAuthManager.UsernameLengthMax;
        ShowBadStatus("Username must be between " + min + " and " + max + " characters.");
        statusOkButtonBad.gameObject.SetActive(false);
    }

    public void OnUserNameInputChanged()
    {
        // Keeps both name forms in step with each edit and clears any old status, such as an
        // "already in use" message.
        userName = usernameField.text.ToLower();
        displayName = usernameField.text;
        HideStatus();
    }

    //--------------------------------------------------
    public void OnSubmitEmail()
    {
        // The email panel only moves on to the password panel once an email has been stored.
        if (!string.IsNullOrEmpty(userEmail))
        {
            emailSelection.SetActive (false);
            passwordSelection.SetActive(true);
            usernameSelection.SetActive(false);
        }
        else
        {
            BLLogger.LogError("You must choose a username");
        }
    }

    public void OnSubmitPassword()
    {
        // The password panel only moves on once a password has been stored.
        if (!string.IsNullOrEmpty(userPass))
        {
            emailSelection.SetActive (false);
            passwordSelection.SetActive(false);
            usernameSelection.SetActive(true);
        }
        else
        {
            BLLogger.LogError("You must choose a password");
        }
    }

    public void OnSubmitUserName()
    {
        // An empty name does nothing, so the button stays enabled.
        if (string.IsNullOrEmpty(userName))
        {
            return;
        }
        // The button stays disabled until a suffix callback or the invalid-name path enables it
        // again, which blocks a second lookup while one is running.
        nameGoButton.interactable = false;
        AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.userNameEnteredEmail);
        ShowGoodStatus("Checking if name is in use");
        statusCheckmarkGood.gameObject.SetActive(false);
        CheckName(userName);
    }

    private void ConfirmUserName()
    {
        // These credentials are handed to ContinueLogin after the default data has been saved.
        Dictionary<string, object> loginCredentials = new Dictionary<string, object>();
        loginCredentials[LocalSaveHandler.AUTH_MODE_KEY] = LocalSaveHandler.AUTH_MODE_EMAIL;
        loginCredentials[LocalSaveHandler.USER_ACCOUNT_KEY] = userEmail;
        loginCredentials[LocalSaveHandler.USER_PASSWORD_KEY] = userPass;
        AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.confirmUsernameEmail);
        UIManager.ShowSpinner();
        // The email credential is linked to the already signed-in current user, so that user's
        // account gains email sign-in.
        FirebaseAuth.DefaultInstance.CurrentUser.LinkWithCredentialAsync(EmailAuthProvider.GetCredential(userEmail, userPass)).ContinueWith(task =>
        {
            // A cancelled or failed link shows an error popup whose callback returns to the
            // initial login page.
            if (task.IsCanceled || task.IsFaulted)
            {
               UIManager.Instance.OpenInformationPopup("Error", "There was an error creating an account", () =>
               {
                   UIManager.Instance.ShowPage(MenuPages.InitialLoginPage);
               }, true);
               BLLogger.LogError("There was an error creating an account");
               return;
            }

            // Stored credentials are switched to email only when the saved login type was
            // anonymous.
            if (GameManager.Instance.localSaveHandler.GetLoginCredential().loginType == LoginType.Anon)
            {
                GameManager.Instance.localSaveHandler.UpdateStoredCredentialsToEmail(userEmail, userPass);
            }
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.enterGameNew);
            AnalyticsManager.Instance.TrackSignInComplete(BLSignInCompleteState.NewEmailAccount);
            // The login state supplies the Firebase user whose id keys the default save data.
            GameState currentState = GameManager.Instance.stateMachine.GetCurrentState(GameStates.Login);
            if (currentState == null)
            {
                UIManager.Instance.OpenNoEscapePopup("Error", "There was an internal error. Please restart the app and try again", true);
            }
            LoginGameState loginState = (LoginGameState) currentState;
            Firebase.Auth.FirebaseUser firebaseUser = loginState.firebaseUser;

            // Default data is saved with the lowercased name and the display casing. On success
            // the login continues, and on failure the spinner is closed and the same error popup
            // as for a failed link is shown.
            GameManager.Instance.saveStateManager.SetDefaultData(firebaseUser.UserId, userName, displayName, (_reponse) =>
            {
                loginState.ContinueLogin(loginCredentials);
            },
            (_reponse, _reason) =>
            {
                UIManager.CloseSpinner();
                UIManager.Instance.OpenInformationPopup("Error", "There was an error creating an account", () =>
                {
                    UIManager.Instance.ShowPage(MenuPages.InitialLoginPage);
                }, true);
                BLLogger.LogError("There was an error creating an account");
            });
        });
    }

    //--------------------------------------------------
    public void OnEmailBack()
    {
        // Going back from the first step leaves the page entirely.
        UIManager.Instance.ShowPage(MenuPages.InitialLoginPage);
    }

    public void OnPasswordBack()
    {
        // Going back only switches panels, so the entered values stay in place.
        emailSelection.SetActive (true);
        passwordSelection.SetActive(false);
        usernameSelection.SetActive(false);
    }

    public void OnNameBack()
    {
        // Going back from the username step shows the password panel again, and the stored
        // password is kept.
        emailSelection.SetActive (false);
        passwordSelection.SetActive(true);
        usernameSelection.SetActive(false);
    }
}
