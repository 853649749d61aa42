/*
 * Runs a step-by-step email sign-in form. When the email field is finished, the address is
 * lowercased and checked asynchronously through the auth manager, and the password section appears
 * only when that check yields no error message. Finishing the password field shows the login
 * button once both values are non-empty. Submitting checks the credentials; on success it hands
 * the account, password and email auth mode to the current login game state, and on failure it
 * closes the spinner and shows a status message. Editing either field hides the later steps until
 * that field is finished again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginPage : MenuPage {
    [SerializeField]
    private InputField userAccountField;
    [SerializeField]
    private InputField userPassField;
    [SerializeField]
    private GameObject emailCheckmark;
    [SerializeField]
    private Text statusLabel;
    [SerializeField]
    private GameObject loginButton;
    [SerializeField]
    private GameObject passwordSubmission;
    [SerializeField]
    private GameObject statusContainer;
    [SerializeField]
    private LinkTextClicker privacyPolicy;
    /// <summary>
    /// Cached copies of the last finished field values; OnSubmit uses these, not the live field
    /// text.
    /// </summary>
    private string userAccount;
    private string userPass;
    private Firebase.Auth.FirebaseUser firebaseUser;

    /// <summary>
    /// Refreshes the clickable link targets from design information every time the page is shown,
    /// under the keys "TOSLINK" and "PPLINK".
    /// </summary>
    public override void Show() {
        base.Show();
        string tosLink = GameManager.Instance.designInformation.tosLink;
        string privacyPolicyLink = GameManager.Instance.designInformation.privacyPolicyLink;
        privacyPolicy.urls["TOSLINK"] = tosLink;
        privacyPolicy.urls["PPLINK"] = privacyPolicyLink;
    }
    /// <summary>
    /// Any edit to the address drops the form back to the email-only step, so a checkmark or
    /// password section from the previous address doesn't stay visible.
    /// </summary>
    public void OnUserAccountInputChanged() {
        emailCheckmark.SetActive(false);
        statusContainer.SetActive(false);
        loginButton.gameObject.SetActive(false);
        passwordSubmission.SetActive(false);
    }
    public void OnUserAccountInputEnded() {
        userAccount = userAccountField.text.ToLower();
        // An empty address hides every later step here, but the check below still runs, and its
        // callback decides the final state of the form.
        if (string.IsNullOrEmpty(userAccount)) {
            passwordSubmission.SetActive(false);
            emailCheckmark.SetActive(false);
            loginButton.SetActive(false);
            statusContainer.SetActive(false);
        }
        else {
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.emailLoginEntered);
        }

        emailCheckmark.SetActive(false);
        GameManager.Instance.saveStateManager.FirebaseAuthManager.CheckEmailExists(userAccount, status => {
            string statusMessage = string.Empty;
            // AccountDoesExist, ValidCredentials and IncorrectPassword leave the message empty,
            // which marks the address as usable; each status that sets a message hides the
            // password step instead.
            switch (status) {
                case AccountStatus.EmptyEmail:
                    statusMessage = "Empty Email";
                    break;
                case AccountStatus.AccountDoesNotExist:
                    AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.emailNotExistLogin);
                    statusMessage = "No account with that email";
                    break;
                case AccountStatus.AccountDoesExist:
                case AccountStatus.ValidCredentials:
                case AccountStatus.IncorrectPassword:
                    break;
                case AccountStatus.MalformedEmail:
                    AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.invalidEmailLogin);
                    statusMessage = "Invalid email address";
                    break;
                case AccountStatus.Unknown:
                    statusMessage = "Unknown Error";
                    break;
            }
            if (String.IsNullOrEmpty(statusMessage)) {
                AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.emailOKLogin);
                emailCheckmark.SetActive(true);
                passwordSubmission.SetActive(true);
                loginButton.SetActive(false);
            } else {
                emailCheckmark.SetActive(false);
                passwordSubmission.SetActive(false);
                loginButton.SetActive(false);
                // Both the cached and the displayed password are cleared, so a password typed for
                // an earlier address can't be submitted later with a new one.
                userPass = string.Empty;
                userPassField.text = string.Empty;
                statusLabel.text = statusMessage;
                statusContainer.SetActive(true);
            }
        });
    }

    /// <summary>
    /// Hides the login button on every keystroke, so it can't be pressed until the password field
    /// is finished again.
    /// </summary>
    public void OnUserPassInputChanged() {
        statusContainer.SetActive(false);
        loginButton.gameObject.SetActive(false);
    }

    public void OnUserPassInputEnded() {
        // The password is lowercased just like the address, so both the credential check and the
        // saved login data receive the lowercased value.
        userPass = userPassField.text.ToLower();
        if (!string.IsNullOrEmpty(userPass) && !string.IsNullOrEmpty(userAccount)) {
            AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.passwordLoginEntered);
            loginButton.gameObject.SetActive(true);
        } else {
            loginButton.gameObject.SetActive(false);
        }
    }

    public void OnSubmit() {
        // If either value is empty, nothing happens: no spinner appears and no check is made.
        if (!string.IsNullOrEmpty(userAccount) && !string.IsNullOrEmpty(userPass)) {
            UIManager.ShowSpinner();
            GameManager.Instance.saveStateManager.FirebaseAuthManager.CheckEmailCredentials(userAccount, userPass, status => {
                string statusMessage = string.Empty;
                switch (status) {
                    case AccountStatus.EmptyEmail:
                        break;
                    case AccountStatus.AccountDoesNotExist:
                        AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.emailNotExistLogin);
                        statusMessage = "No Account exists with that email";
                        break;
                    case AccountStatus.ValidCredentials:
                        AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.correctPassword);
                        break;
                    case AccountStatus.IncorrectPassword:
                        AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.incorrectPassword);
                        statusMessage = "Incorrect Password";
                        break;
                    case AccountStatus.MalformedEmail:
                        AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.invalidEmailLogin);
                        statusMessage = "Invalid email";
                        break;
                    case AccountStatus.Unknown:
                        statusMessage = "Unknown Error";
                        break;
                }
                // An empty message continues the login, and an address that isn't empty is
                // recorded as an existing email account sign-in.
                if (String.IsNullOrEmpty(statusMessage)) {
                    Dictionary<string, object> loginData = new Dictionary<string, object>();
                    loginData.Add(LocalSaveHandler.AUTH_MODE_KEY, LocalSaveHandler.AUTH_MODE_EMAIL);
                    loginData.Add(LocalSaveHandler.USER_ACCOUNT_KEY, userAccount);
                    loginData.Add(LocalSaveHandler.USER_PASSWORD_KEY, userPass);
                    AnalyticsManager.Instance.TrackEnterSignInState(BLEnterSignInState.enterGameExisting);
                    AnalyticsManager.Instance.TrackSignInComplete(BLSignInCompleteState.ExistingEmailAccount);
                    // The login game state is cast directly to LoginGameState, and the spinner is
                    // left open on this path while ContinueLogin proceeds.
                    var state = GameManager.Instance.stateMachine.GetCurrentState(GameStates.Login);
                    var loginState = (LoginGameState)state;
                    loginState.ContinueLogin(loginData);
                    statusContainer.SetActive(false);
                } else {
                    // The spinner is closed only on failure, which leaves the form usable for
                    // another try with the message shown.
                    UIManager.CloseSpinner();
                    statusLabel.text = statusMessage;
                    statusContainer.SetActive(true);
                }
            });
        }
    }

    /// <summary>
    /// Returns to the initial login page without clearing the cached account or password.
    /// </summary>
    public void OnBack() {
        UIManager.Instance.ShowPage(MenuPages.InitialLoginPage, false);
    }
}
