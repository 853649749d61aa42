/*
 * Drives the login stage of the game's state machine. It picks a sign-in path from passed-in or
 * locally saved credentials, signs in through FirebaseAuthManager and loads the user's profile. It
 * then downloads the config list and the configs, checks for a required or available upgrade, and
 * downloads user details before switching to the Menu state. Each step is asynchronous and
 * continues in the next callback: OnEnter, then Login or the wait coroutine, then a success
 * callback, OnDownloadWordUserCallback, the config downloads and DownloadUserDetail. The
 * credentials and firebaseUser fields carry state between these callbacks, and failures lead to
 * error popups or ErrorState.
 */
using Firebase.Auth;
using Firebase.Analytics;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using System;


public class LoginGameState : GameState {

    /// <summary>
    /// Signed-in user, set by the success paths before the profile fetch; later callbacks read its
    /// UserId, so it must be set before they run.
    /// </summary>
    public FirebaseUser firebaseUser;
    /// <summary>
    /// Auth settings stored under LocalSaveHandler keys (mode, account, password, FB creds,
    /// force-reauth flag). Login reads them to choose the sign-in method, and they are passed on in
    /// LoginSuccessResponseData. A login failure replaces them with an empty dictionary, and a new
    /// anonymous account replaces them with an anonymous stub.
    /// </summary>
    private Dictionary<string, object> credentials;

    /// <summary>
    /// Static, so the soft upgrade popup appears at most once per app run even if this state is
    /// entered again; the forced upgrade check ignores it.
    /// </summary>
    static bool upgradeShown = false;

    #region GameState Overrides

    /// <summary>
    /// Non-null params skip the saved-credential lookup and go straight to Login with them.
    /// Otherwise saved credentials are loaded, and if no re-auth is forced and an auth mode is
    /// saved, the coroutine waits for Firebase to restore a signed-in user before falling back to
    /// Login.
    /// </summary>
    public override void OnEnter(Dictionary<string, object> _params)
    {
        LoadingTimeManager.RecordLoadingStep(LoadingStep.EnterLoginState);
        if (_params != null)
        {
            //These params are from initial login page, that gets its credentials directly from firebase
            this.credentials = _params;
            Login();
        }
        else
        {
            //Before start flow we check if Firebase already has a user signed in to skip login
            GameManager.Instance.localSaveHandler.HasSavedCredentials(ref credentials);
            // The flag is unboxed straight to int, so it must be stored as a boxed int; a value of
            // 1 sends the flow to Login even when an auth mode is saved.
            bool mustForceLogIn = credentials.ContainsKey(LocalSaveHandler.FORCE_REAUTH_KEY) &&
                (int)credentials[LocalSaveHandler.FORCE_REAUTH_KEY] == 1;

            //If the save progress has not been reset and we have saved credentials
            if (!mustForceLogIn && credentials.ContainsKey(LocalSaveHandler.AUTH_MODE_KEY) 
                && !string.IsNullOrEmpty((string)credentials[LocalSaveHandler.AUTH_MODE_KEY]))
            {
                //Wait for FirebaseAuth to sign in a previously signed user
                UIManager.Instance.StartCoroutine(WaitForFirebaseAuthInitialization());
            }
            else
            {
                Login();
            }
        }
    }

    public override void OnRefresh()
    {

    }

    public override void OnExit()
    {

    }

	#endregion GameState Overrides

    /// <summary>
    /// Polls once per frame until FirebaseAuthManager reports it has initialized or about 3 seconds
    /// of frame time have passed. Elapsed time sums Time.deltaTime, so at 60 fps it gives up after
    /// roughly 180 frames.
    /// </summary>
    private System.Collections.IEnumerator WaitForFirebaseAuthInitialization()
    {
        //3 Seconds is a reasonable amount of time to wait for FirebaseAuth 
        //to not find any user in persistent storage
        const float maxSecondsToWait = 3f;
        
        //Wait for 3 seconds or until Firebase inits
        float elapsedTime = 0f;
        while(elapsedTime < maxSecondsToWait)
        {
            if(GameManager.Instance.saveStateManager.FirebaseAuthManager.hasFinishedInitializing){
                break;
            }
            yield return new WaitForEndOfFrame();
            elapsedTime += Time.deltaTime;
        }

        //Check if previously signed in
        FirebaseUser previouslySignedInUser = GameManager.Instance.saveStateManager.FirebaseAuthManager.user;
        // A restored user goes to OnLoginSuccessCallback, which fetches the profile. No user,
        // including a timeout before init, falls back to Login with the saved credentials.
        if(previouslySignedInUser != null)
        {
            //Skip login
            this.OnLoginSuccessCallback(previouslySignedInUser);
        }
        else
        {
            //Do the normal log in flow
            Login();
        }
    }

    /// <summary>
    /// Chooses the sign-in call from the auth mode in credentials; a missing or unrecognized mode
    /// creates a new anonymous account. The spinner shown here is closed by OnError or
    /// OnLoginFailCallback on failure.
    /// </summary>
    private void Login()
    {
        UIManager.ShowSpinner();
        if(credentials.ContainsKey(LocalSaveHandler.AUTH_MODE_KEY) 
            && (string)credentials[LocalSaveHandler.AUTH_MODE_KEY] == LocalSaveHandler.AUTH_MODE_ANON)
        {//Anonymous auth
            // Anonymous sign-in has three outcomes. A new account is treated as an error and then
            // as a fresh anonymous account. An existing account arrives with its profile JSON
            // already fetched. Failure goes to OnLoginFailCallback.
            GameManager.Instance.saveStateManager.FirebaseAuthManager.SignInAnonymous(OnAnonymousLoginCreatedNewAccount, OnLoginSuccessCallbackExisting, OnLoginFailCallback);
        }
        else if(credentials.ContainsKey(LocalSaveHandler.AUTH_MODE_KEY) 
            && (string)credentials[LocalSaveHandler.AUTH_MODE_KEY] == LocalSaveHandler.AUTH_MODE_EMAIL)
        {//Email/pass auth
            // The casts assume the account and password keys exist; a missing key throws from the
            // dictionary indexer.
            GameManager.Instance.saveStateManager.FirebaseAuthManager.SignInEmail((string)credentials[LocalSaveHandler.USER_ACCOUNT_KEY],
                                                                                  (string)credentials[LocalSaveHandler.USER_PASSWORD_KEY],
                                                                                  OnLoginSuccessCallback, OnLoginFailCallback);
        }
        else if(credentials.ContainsKey(LocalSaveHandler.AUTH_MODE_KEY) 
            && (string)credentials[LocalSaveHandler.AUTH_MODE_KEY] == LocalSaveHandler.AUTH_MODE_FB)
        {//Facebook auth
            // The user name is the fixed prefix plus a random number in [10000000, 50000000),
            // because Range excludes its int maximum; the email argument is the same string
            // lowercased.
            string randomUserName = "ixsafen" + UnityEngine.Random.Range(10000000,50000000);
            string randomEmail =randomUserName.ToLower();

            GameManager.Instance.saveStateManager.FirebaseAuthManager.SignInFacebook((string)credentials[LocalSaveHandler.USER_FB_CREDS_KEY],
                randomEmail,
                randomUserName,
                                                                                     OnLoginSuccessCallback, 
                                                                                     OnLoginFailCallback);
        }
        else
        {//Any other case create anon account since we dont have any credentials to try to login
            // Failures here go to OnError rather than OnLoginFailCallback, so no retry callback is
            // set on this path.
            GameManager.Instance.saveStateManager.FirebaseAuthManager.CreateAnonymousAccount(
                this.OnAnonymousAccountCreated,
                this.OnError);
        }
    }

    /// <summary>
    /// Used when only the user is known: it fetches the profile by user id and then continues in
    /// OnDownloadWordUserCallback. Profile fetch failures go to OnLoginFailCallback.
    /// </summary>
    private void OnLoginSuccessCallback(FirebaseUser _firebaseUser)
    {
        LoadingTimeManager.RecordLoadingStep(LoadingStep.LoginSuccess);

        FirebaseAnalytics.LogEvent("TestingEvents");

        this.firebaseUser = _firebaseUser;

        GameManager.Instance.saveStateManager.GetUserProfileById(firebaseUser.UserId, (string result) =>
            {
                this.OnDownloadWordUserCallback(firebaseUser.UserId, result);
            }, OnLoginFailCallback);
    }

    /// <summary>
    /// Variant for anonymous sign-in into an existing account; the profile JSON arrives with the
    /// user, so no second fetch is made.
    /// </summary>
    private void OnLoginSuccessCallbackExisting(FirebaseUser _firebaseUser, string result)
    {
        LoadingTimeManager.RecordLoadingStep(LoadingStep.LoginSuccess);

        FirebaseAnalytics.LogEvent("TestingEvents");

        this.firebaseUser = _firebaseUser;

        OnDownloadWordUserCallback(firebaseUser.UserId, result);
    }

    /// <summary>
    /// Join point for the login paths. It builds LoginSuccessResponseData from credentials,
    /// firebaseUser and the profile JSON and broadcasts it, then starts the config download and
    /// messaging setup.
    /// </summary>
    private void OnDownloadWordUserCallback(string userId, string _wordUser)
    {
        LoadingTimeManager.RecordLoadingStep(LoadingStep.WordsUserLoaded);

        //Initialize the states global struct
        LoginSuccessResponseData responseData =
            new LoginSuccessResponseData(credentials, firebaseUser, _wordUser, userId);

        GameManager.Instance.eventManager.OnLoginScucess.Invoke(responseData);

        //Update Server with last login time
        GameManager.Instance.saveStateManager.UpdateLoginTimeStamp(GameManager.Instance.userData.serverUser.UserId, string.Empty);
        DownloadGameConfig();

        //Init FirebaseMessaging
        GameManager.Instance.saveStateManager.InitFirebaseMessaging();
    }

    /// <summary>
    /// A brand-new account from anonymous sign-in means no earlier account was restored. After a
    /// popup that can't be dismissed, the new account follows the same path as
    /// OnAnonymousAccountCreated.
    /// </summary>
    private void OnAnonymousLoginCreatedNewAccount(FirebaseUser _firebaseUser)
    {
        LoadingTimeManager.RecordLoadingStep(LoadingStep.ErrorSigningIn);

        UIManager.Instance.OpenInformationPopup("Error", "There was an error signing you in, please log in again",
            () =>
            {
                OnAnonymousAccountCreated(_firebaseUser);
            }, false);//No escape
    }

    /// <summary>
    /// Replaces credentials with a stub holding only the anonymous mode, so later steps and
    /// LoginSuccessResponseData see a matching auth mode. It then fetches any profile under the new
    /// user id.
    /// </summary>
    private void OnAnonymousAccountCreated(FirebaseUser _firebaseUser)
    {
        LoadingTimeManager.RecordLoadingStep(LoadingStep.NewAnonymousAccountCreated);

        if (GameManager.Instance.eventManager.OnAnonymousAccountCreatedLoadStep != null)
        {
            GameManager.Instance.eventManager.OnAnonymousAccountCreatedLoadStep();
        }

        this.firebaseUser = _firebaseUser;

        //Set up stub credentials
        credentials = new Dictionary<string, object>();
        credentials[LocalSaveHandler.AUTH_MODE_KEY] = LocalSaveHandler.AUTH_MODE_ANON;

        GameManager.Instance.saveStateManager.GetUserProfileById(firebaseUser.UserId, (string result)=>{
            this.OnLoadAnonymousAccount(result);
        }, OnError);
    }

    /// <summary>
    /// Resumes the flow with supplied credentials and the user currently signed in on
    /// FirebaseAuth.DefaultInstance. CurrentUser must be non-null, or reading UserId throws.
    /// </summary>
    public void ContinueLogin(Dictionary<string, object> creds) {
        credentials = creds;
        firebaseUser = FirebaseAuth.DefaultInstance.CurrentUser;
        GameManager.Instance.saveStateManager.GetUserProfileById(
            firebaseUser.UserId, (string result)=>{
                OnDownloadWordUserCallback(firebaseUser.UserId, result);
            }, OnLoginFailCallback);
    }

    /// <summary>
    /// A non-empty profile means an account already exists for this user. The player may keep it
    /// and continue the login flow, or sign out and create a fresh anonymous account, which loops
    /// back through OnAnonymousAccountCreated. An empty profile shows the initial login page
    /// instead.
    /// </summary>
    private void OnLoadAnonymousAccount(string result)
    {
        if (GameManager.Instance.eventManager.OnAnonymousAccountLoadedLoadStep != null)
        {
            GameManager.Instance.eventManager.OnAnonymousAccountLoadedLoadStep();
        }

        if (!string.IsNullOrEmpty(result))
        {
            JSONObject wordUser = JSON.Parse(result) as JSONObject;

            string userDetailJson = result;
            JSONObject json = JSON.Parse(userDetailJson) as JSONObject;
            // userName comes from the profile's top-level userName field and is put into the
            // prompt and button text by Replace.
            string userName = (string)json["userName"];

            //Offer user to restore account
            string message = "We've found an account: \"{userName}\" linked to this device. Would you live to use it, or create a new one?".Replace("{userName}", userName);
            string option1 = "Use {userName}".Replace("{userName}", userName);
            string option2 = "Create New Account";
            UIManager.Instance.OpenConfirmationPopup(
                "Login", message, option1, option2, 
                () => {//OnYes use the existing account
                    OnDownloadWordUserCallback(firebaseUser.UserId, result);
                },
                () => {//OnNo sign out and create a new account
                    GameManager.Instance.saveStateManager.FirebaseAuthManager.SignOut();
                    GameManager.Instance.saveStateManager.FirebaseAuthManager.CreateAnonymousAccount(
                        this.OnAnonymousAccountCreated,
                        this.OnError);
                } 
                );
        }else{//Tell user the need to setup their name
            UIManager.Instance.ShowPageInABit(MenuPages.InitialLoginPage, false);
        }
    }

    /// <summary>
    /// Closes the spinner opened in Login and shows the error detail in a popup; unlike
    /// OnLoginFailCallback, it sets no retry callback.
    /// </summary>
    private void OnError(string errorDetail)
    {
        UIManager.CloseSpinner();
        UIManager.Instance.OpenNoEscapePopupWithError(
            "Error!",
            "Error creating an account. Please restart the app and try again.",
            errorDetail, true);
    }

    /// <summary>
    /// Clears credentials, so the retry in the popup callback resets the local save and then
    /// reaches the final anonymous-account branch of Login, since no auth mode remains.
    /// </summary>
    private void OnLoginFailCallback(string _reason)
    {
        UIManager.CloseSpinner();

        //Error signing in
        credentials = new Dictionary<string, object>();

        UIManager.Instance.OpenInformationPopup(
            "Error", 
            "There was an error signing you in. Please restart the app and try again.",
            () =>
            {
                GameManager.Instance.localSaveHandler.Reset();
                Login();
            }, true);
    }

    /// <summary>
    /// Two-stage download: the config list first, then the configs for that list. Either failure
    /// moves to ErrorState.
    /// </summary>
    public void DownloadGameConfig()
    {
        GameManager.Instance.saveStateManager.DownloadConfigList(OnDownloadConfigListSuccess, OnDownloadConfigFailed);
    }

    private void OnDownloadConfigListSuccess(SimpleJSON.JSONArray _response)
    {
        LoadingTimeManager.RecordLoadingStep(LoadingStep.ConfigListLoaded);
        GameManager.Instance.saveStateManager.DownloadConfigs(_response, OnDownloadConfigSuccess, OnDownloadConfigFailed);
    }

    /// <summary>
    /// Configs are applied before the version check because ShowUpgradeIfNecessary reads AppInfo
    /// values from configManager. When it returns true (forced upgrade or parse error), the flow
    /// stops here and no state change follows.
    /// </summary>
    private void OnDownloadConfigSuccess(SimpleJSON.JSONArray _response)
    {
        LoadingTimeManager.RecordLoadingStep(LoadingStep.ConfigLoaded);
        GameManager.Instance.configManager.setConfig(_response);

        string serverUserId = GameManager.Instance.userData.serverUser.UserId;
        bool updateNeeded = ShowUpgradeIfNecessary();

        if (!updateNeeded)
        {
            GameManager.Instance.ConfigWasInitialized(
                () => {
                    if (GameManager.Instance.eventManager.OnConfigAppliedLoadStep != null)
                    {
                        GameManager.Instance.eventManager.OnConfigAppliedLoadStep();
                    }

                    DownloadUserDetail();
                });
        }


    }

    private void OnDownloadConfigFailed(string _response)
    {
        GameManager.Instance.stateMachine.ChangeState(GameStates.ErrorState, null);
    }

    /// <summary>
    /// Returns true when play must stop: the build is older than the platform's forced version, or
    /// a version string fails to parse. A newer latest version only shows a one-time soft popup and
    /// returns false, so loading continues behind it.
    /// </summary>
    bool ShowUpgradeIfNecessary()
    {
        try
        {
            // new Version throws on a missing or malformed string, such as the empty default when
            // an AppInfo key is absent, and the catch below turns that into a blocking error.
            Version current = new Version(CurrentBundleVersion.fullVersion);
            Version latestVersion = null;
            Version forceVersion = null;
            string forceUrl = null;
            string softLink = null;
            string upgradeMessage = null;
            string upgradeRequiredMessage = null;

            // Alpha builds use the Dev keys on any platform; the last branch covers non-alpha
            // builds that aren't Android.
            if(GameManager.IsAlphaBuild())
            {
                latestVersion = new Version(GameManager.Instance.configManager.GetString("AppInfo.LatestVersionDev", string.Empty));
                forceVersion = new Version(GameManager.Instance.configManager.GetString("AppInfo.ForceVersionDev", string.Empty));
                forceUrl = GameManager.Instance.configManager.GetString("AppInfo.ForceUpdateLinkDev", string.Empty);
                softLink = GameManager.Instance.configManager.GetString("AppInfo.SoftUpdateLinkDev", string.Empty);
            }
            else if (GameManager.IsAndroid()) 
            { 
                latestVersion = new Version(GameManager.Instance.configManager.GetString("AppInfo.LatestVersionAndroid", string.Empty));
                forceVersion = new Version(GameManager.Instance.configManager.GetString("AppInfo.ForceVersionAndroid", string.Empty));
                forceUrl = GameManager.Instance.configManager.GetString("AppInfo.ForceUpdateLinkAndroid", string.Empty);
                softLink = GameManager.Instance.configManager.GetString("AppInfo.SoftUpdateLinkAndroid", string.Empty);
            }
            else
            {
                latestVersion = new Version(GameManager.Instance.configManager.GetString("AppInfo.LatestVersion", string.Empty));
                forceVersion = new Version(GameManager.Instance.configManager.GetString("AppInfo.ForceVersion", string.Empty));
                forceUrl = GameManager.Instance.configManager.GetString("AppInfo.ForceUpdateLink", string.Empty);
                softLink = GameManager.Instance.configManager.GetString("AppInfo.SoftUpdateLink", string.Empty);
            }

            if (string.IsNullOrEmpty(upgradeMessage))
            {
                upgradeMessage = "You are running {version}\n but {latestVersion} is available";

                if(!string.IsNullOrEmpty(softLink))
                    upgradeMessage = "You are running {version}\n but {latestVersion} is available, would you like to update now?";
            }
            
            if (string.IsNullOrEmpty(upgradeRequiredMessage))
                upgradeRequiredMessage = "You must upgrade to continue playing!\n(You are running version {version} but {forceVersion} is required.)";

            // Without a soft link, the optional update points at the force link.
            if(string.IsNullOrEmpty(softLink))
                softLink = forceUrl;

            // Version compares numerically component by component, so 1.10.0 is greater than
            // 1.9.5. Below the forced version, the player is blocked with or without a link, and
            // true is returned.
            if(current < forceVersion)
            {
                upgradeRequiredMessage = upgradeRequiredMessage.Replace("{version}", current.ToString()).Replace("{forceVersion}", forceVersion.ToString());

                if(string.IsNullOrEmpty(forceUrl))
                {
                    UIManager.Instance.OpenNoEscapePopup("Upgrade Required!", upgradeRequiredMessage, false);
                }
                else
                {
                    UIManager.Instance.OpenNoEscapePopupWithLink("Upgrade Required!", upgradeRequiredMessage, forceUrl);
                }

                return true;
            }
            else if (!upgradeShown && latestVersion > current)
            {
                // Set before the popup opens, so later entries to this state skip the soft prompt.
                upgradeShown = true;

                upgradeMessage = upgradeMessage.Replace("{version}", current.ToString()).Replace("{latestVersion}", latestVersion.ToString());

                if(string.IsNullOrEmpty(softLink))
                {
                    UIManager.Instance.OpenInformationPopup("Upgrade available!", upgradeMessage, false);
                }
                else
                {
                    UIManager.Instance.OpenConfirmationPopup("Upgrade available!", upgradeMessage, 
                       () =>
						{
							Application.OpenURL(softLink);
						},
						() =>
						{
							//DoNothing
						});
                }
            }
        }
        catch (Exception e) {
            BLLogger.LogException(e);
            UIManager.Instance.OpenNoEscapePopupWithError("LOAD ERROR!", "Unable to parse versions! (Please restart the app and try again.)", e.ToString(), true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the server user id rather than the Firebase id. Success hands the details to
    /// eventManager and enters the Menu state; failure enters ErrorState.
    /// </summary>
    private void DownloadUserDetail()
    {
        string serverUserId = GameManager.Instance.userData.serverUser.UserId;
        GameManager.Instance.saveStateManager.DownloadUserDetail(serverUserId, 
            OnDownloadUserDetailsSuccess, 
            OnDownloadUserDetailsFailure);
    }

    private void OnDownloadUserDetailsSuccess(JSONObject _userDetails)
    {
        GameManager.Instance.eventManager.OnDownloadUserDetailsSuccess(_userDetails);

        //Change State
        GameManager.Instance.stateMachine.ChangeState(GameStates.Menu, null);
    }

    private void OnDownloadUserDetailsFailure(string failure)
    {
        GameManager.Instance.stateMachine.ChangeState(GameStates.ErrorState, null);
    }
}
