/*
 * Keeps the player's last sign-in method and its credentials in PlayerPrefs so the app can sign in
 * again on a later launch. The constructor subscribes to the login-success event, which writes the
 * server's reported credentials, and then loads the stored values into private fields. The Update
 * methods let callers switch or edit the stored method later. HasSavedCredentials answers from the
 * loaded fields, while GetLoginCredential and GetFirebaseLoginCredential read PlayerPrefs
 * directly, so they see writes the fields have not picked up yet. LoginCredential carries a
 * sign-in type and key to and from a JSON object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase.Auth;

public class LocalSaveHandler
{
    /// <summary>
    /// These are the values written under AUTH_MODE_KEY. GetLoginCredential and
    /// GetFirebaseLoginCredential compare the stored mode against these exact strings.
    /// </summary>
    public static string AUTH_MODE_ANON = "Anon";
    public static string AUTH_MODE_EMAIL = "Email";
    public static string AUTH_MODE_FB = "FB";

    /// <summary>
    /// In alpha builds every PlayerPrefs key gets an ALPHA suffix, so "authMode" becomes
    /// "authModeALPHA". Alpha and regular builds therefore keep separate stored credentials on one
    /// device. The key is recomputed on each read.
    /// </summary>
    public static string AUTH_MODE_KEY { get { return "authMode" + ((GameManager.IsAlphaBuild()) ? "ALPHA" : string.Empty); } }
    public static string USER_ACCOUNT_KEY { get { return "userAccount" + ((GameManager.IsAlphaBuild()) ? "ALPHA" : string.Empty); } }
    public static string USER_PASSWORD_KEY { get { return "userPassword" + ((GameManager.IsAlphaBuild()) ? "ALPHA" : string.Empty); } }
    public static string USER_FB_CREDS_KEY { get { return "fbCreds" + ((GameManager.IsAlphaBuild()) ? "ALPHA" : string.Empty); } }
    public static string USER_FB_ID_KEY { get { return "fbID" + ((GameManager.IsAlphaBuild()) ? "ALPHA" : string.Empty); } }
	public static string FORCE_REAUTH_KEY { get { return "forceReAuth" + ((GameManager.IsAlphaBuild()) ? "ALPHA" : string.Empty); } }

    /// <summary>
    /// Cached copies of the PlayerPrefs values, filled by LoadLocalSavedData. An absent key loads
    /// as an empty string, and Reset sets these fields to null.
    /// </summary>
    private string savedAuthMode;
    private string savedUserAccount;
    private string savedUserPassword;
    private string savedUserFbCreds;
    private string savedUserFbID;
	private int savedForceReauth;

    /// <summary>
    /// GameManager.Instance and its eventManager must exist before this is constructed, because the
    /// subscription happens before anything else.
    /// </summary>
    public LocalSaveHandler()
    {
        GameManager.Instance.eventManager.OnLoginScucess += OnLoginSuccess;
        
        // Load stored Data
        LoadLocalSavedData();
    }

    public void LoadLocalSavedData()
    {
        // A missing key becomes an empty string, or 0 for force-reauth, so the later checks can
        // compare against string.Empty.
        savedAuthMode = (PlayerPrefs.HasKey(LocalSaveHandler.AUTH_MODE_KEY)) ? PlayerPrefs.GetString(LocalSaveHandler.AUTH_MODE_KEY) : string.Empty;
        savedUserAccount = (PlayerPrefs.HasKey(LocalSaveHandler.USER_ACCOUNT_KEY)) ? PlayerPrefs.GetString(LocalSaveHandler.USER_ACCOUNT_KEY) : string.Empty;
        savedUserPassword = (PlayerPrefs.HasKey(LocalSaveHandler.USER_PASSWORD_KEY)) ? PlayerPrefs.GetString(LocalSaveHandler.USER_PASSWORD_KEY) : string.Empty;
        savedUserFbCreds = (PlayerPrefs.HasKey(LocalSaveHandler.USER_FB_CREDS_KEY)) ? PlayerPrefs.GetString(LocalSaveHandler.USER_FB_CREDS_KEY) : string.Empty;
        savedUserFbID = (PlayerPrefs.HasKey(LocalSaveHandler.USER_FB_ID_KEY)) ? PlayerPrefs.GetString(LocalSaveHandler.USER_FB_ID_KEY) : string.Empty;
        savedForceReauth = (PlayerPrefs.HasKey(LocalSaveHandler.FORCE_REAUTH_KEY)) ? PlayerPrefs.GetInt(LocalSaveHandler.FORCE_REAUTH_KEY) : 0;
        
        // A stored account and password override whatever mode was saved. Any non-empty pair makes
        // the cached mode Email, even if FB or Anon was stored.
        if(savedUserAccount != string.Empty && savedUserPassword != string.Empty)
        {
            savedAuthMode = AUTH_MODE_EMAIL;
        }
    }

    /// <summary> Reset all cached data and data stored locally </summary>
    public void Reset()
    {
        // Delete all local data
        LocalSaveHandler.RemoveStoredCredentials();

        // reset private variables
        this.savedAuthMode = null;
        this.savedUserAccount = null;
        this.savedUserPassword = null;
        this.savedUserFbCreds = null;
        this.savedUserFbID = null;
        this.savedForceReauth = 0;
    }

    /// <summary> Set all data saved in PlayerPrefs to empty </summary>
    public static void RemoveStoredCredentials()
    {
        // Delete all local data
        PlayerPrefs.DeleteKey(LocalSaveHandler.AUTH_MODE_KEY);
        PlayerPrefs.DeleteKey(LocalSaveHandler.USER_ACCOUNT_KEY);
        PlayerPrefs.DeleteKey(LocalSaveHandler.USER_PASSWORD_KEY);
        PlayerPrefs.DeleteKey(LocalSaveHandler.USER_FB_CREDS_KEY);
        PlayerPrefs.DeleteKey(LocalSaveHandler.USER_FB_ID_KEY);
        PlayerPrefs.DeleteKey(LocalSaveHandler.FORCE_REAUTH_KEY);
    }

    /// <summary>
    /// Answers from the cached fields, not from PlayerPrefs, and returns true only when a non-empty
    /// auth mode is cached. Either way the caller's dictionary is replaced with a new one, keyed by
    /// the same PlayerPrefs key strings including any ALPHA suffix. On false every entry is empty
    /// and force-reauth is 0. After Reset the cached mode is null, so this returns false.
    /// </summary>
    public bool HasSavedCredentials(ref Dictionary<string, object> credentials)
    {
        if(!string.IsNullOrEmpty(savedAuthMode))
        { 
            credentials = new Dictionary<string, object>();
            credentials[AUTH_MODE_KEY] = savedAuthMode;
            credentials[USER_ACCOUNT_KEY] = savedUserAccount;
            credentials[USER_PASSWORD_KEY] = savedUserPassword;
            credentials[USER_FB_CREDS_KEY] = savedUserFbCreds;
            credentials[USER_FB_ID_KEY] = savedUserFbID;
            credentials[FORCE_REAUTH_KEY] = savedForceReauth;

            return true;
        }

        credentials = new Dictionary<string, object>();
        credentials[AUTH_MODE_KEY] = string.Empty;
        credentials[USER_ACCOUNT_KEY] = string.Empty;
        credentials[USER_PASSWORD_KEY] = string.Empty;
        credentials[USER_FB_CREDS_KEY] = string.Empty;
        credentials[USER_FB_ID_KEY] = string.Empty;
        credentials[FORCE_REAUTH_KEY] = 0;

        return false;
    }

    /// <summary>
    /// Runs on each login-success event. It writes the server's values straight to PlayerPrefs and
    /// clears force-reauth to 0. It leaves the cached fields alone, so HasSavedCredentials reflects
    /// these values only after LoadLocalSavedData runs again.
    /// </summary>
    private void OnLoginSuccess(LoginSuccessResponseData _serverResponse)
    {
        PlayerPrefs.SetString(AUTH_MODE_KEY, _serverResponse.authMode);
        PlayerPrefs.SetString(USER_ACCOUNT_KEY, _serverResponse.userEmail);
        PlayerPrefs.SetString(USER_PASSWORD_KEY, _serverResponse.userPass);
        PlayerPrefs.SetString(USER_FB_CREDS_KEY, _serverResponse.userFbCreds);
        PlayerPrefs.SetString(USER_FB_ID_KEY, _serverResponse.userFbID);
		PlayerPrefs.SetInt(FORCE_REAUTH_KEY, 0);
    }

    /// <summary>
    /// Switches storage to Facebook: account and password are overwritten and the token and id are
    /// stored. Like the email variant, this writes PlayerPrefs only and leaves force-reauth and the
    /// cached fields unchanged.
    /// </summary>
    public void UpdateStoredCredentialsToFacebook(string accessToken, string fbId)
    {
        PlayerPrefs.SetString(AUTH_MODE_KEY, AUTH_MODE_FB);
        PlayerPrefs.SetString(USER_ACCOUNT_KEY, null);
        PlayerPrefs.SetString(USER_PASSWORD_KEY, null);
        PlayerPrefs.SetString(USER_FB_CREDS_KEY, accessToken);
        PlayerPrefs.SetString(USER_FB_ID_KEY, fbId);
    }

    public void UpdateStoredCredentialsToEmail(string email, string password)
    {
        PlayerPrefs.SetString(AUTH_MODE_KEY, AUTH_MODE_EMAIL);
        PlayerPrefs.SetString(USER_ACCOUNT_KEY, email);
        PlayerPrefs.SetString(USER_PASSWORD_KEY, password);
        PlayerPrefs.SetString(USER_FB_CREDS_KEY, null);
        PlayerPrefs.SetString(USER_FB_ID_KEY, null);
    }

    /// <summary>
    /// Edits only an email-mode record, checked against PlayerPrefs rather than the cache. In any
    /// other mode the call does nothing. Unlike the Update...To methods, it also refreshes the
    /// cached field.
    /// </summary>
    public void UpdateStoredEmailCredentials(string email)
    {
        if (PlayerPrefs.HasKey(AUTH_MODE_KEY) && PlayerPrefs.GetString(AUTH_MODE_KEY) == LocalSaveHandler.AUTH_MODE_EMAIL)
        {
            PlayerPrefs.SetString(USER_ACCOUNT_KEY, email);
            savedUserAccount = email;
        }
    }

    public void UpdateStoredPasswordCredentials(string password)
    {
        if (PlayerPrefs.HasKey(AUTH_MODE_KEY) && PlayerPrefs.GetString(AUTH_MODE_KEY) == LocalSaveHandler.AUTH_MODE_EMAIL)
        {
            PlayerPrefs.SetString(USER_PASSWORD_KEY, password);
            savedUserPassword = password;
        }
    }

    /// <summary>
    /// Sets the flag to 1 in both PlayerPrefs and the cache. Within this class it returns to 0 only
    /// on a login-success event, Reset or RemoveStoredCredentials.
    /// </summary>
    public void SetForceReauth()
    {

        PlayerPrefs.SetInt(FORCE_REAUTH_KEY, 1);
        this.savedForceReauth = 1;
    }

    /// <summary>
    /// Reads PlayerPrefs directly. A missing or unrecognised mode falls through to Anon with an
    /// empty key. For email the key is the account, and for Facebook it is the stored Facebook id
    /// rather than the access token.
    /// </summary>
    public LoginCredential GetLoginCredential()
    {
        LoginType type = LoginType.Anon;
        string mode = (PlayerPrefs.HasKey(AUTH_MODE_KEY)) ? PlayerPrefs.GetString(AUTH_MODE_KEY) : string.Empty;
        string key = string.Empty;
        if (mode.Equals(AUTH_MODE_ANON))
        {
            type = LoginType.Anon;
            key = string.Empty;
        }
        else if (mode.Equals(AUTH_MODE_EMAIL))
        {
            type = LoginType.Email;
            key = (PlayerPrefs.HasKey(USER_ACCOUNT_KEY)) ? PlayerPrefs.GetString(USER_ACCOUNT_KEY) : string.Empty;
        }
        else if (mode.Equals(AUTH_MODE_FB))
        {
            type = LoginType.Facebook;
            key = (PlayerPrefs.HasKey(USER_FB_ID_KEY)) ? PlayerPrefs.GetString(USER_FB_ID_KEY) : string.Empty;
        }

        return new LoginCredential(type, key);
    }

    /// <summary>
    /// Builds a Firebase credential from PlayerPrefs: email and password for Email mode, and the
    /// stored access token for FB mode. Anon, missing or unknown modes return null, so callers must
    /// handle that case.
    /// </summary>
    public Credential GetFirebaseLoginCredential()
    {
        string mode = (PlayerPrefs.HasKey(AUTH_MODE_KEY)) ? PlayerPrefs.GetString(AUTH_MODE_KEY) : string.Empty;
        
        if (mode.Equals(AUTH_MODE_EMAIL))
        {
            return Firebase.Auth.EmailAuthProvider.GetCredential(PlayerPrefs.GetString(USER_ACCOUNT_KEY), PlayerPrefs.GetString(USER_PASSWORD_KEY));
        }
        else if (mode.Equals(AUTH_MODE_FB))
        {
            return Firebase.Auth.FacebookAuthProvider.GetCredential(PlayerPrefs.GetString(USER_FB_CREDS_KEY));
        }

        return null;
    }
}

/// <summary>
/// A sign-in type plus an optional key, serialised as a JSON object with a "Type" name and an
/// optional "Key".
/// </summary>
public class LoginCredential
{
    public LoginType loginType { get; private set; }
    public string loginKey { get; private set; }

    public LoginCredential(SimpleJSON.JSONObject obj)
    {
        loginType = ((string)obj["Type"]).ToEnum<LoginType>();
        loginKey = string.Empty;
        // A missing "Key" leaves loginKey empty rather than null.
        if (obj["Key"] != null)
        {
            loginKey = (string)obj["Key"];
        }
    }

    public LoginCredential(LoginType _loginType, string _loginKey)
    {
        this.loginType = _loginType;
        this.loginKey = _loginKey;
    }

    public SimpleJSON.JSONObject AsJSONObject
    {
        get
        {
            SimpleJSON.JSONObject obj = new SimpleJSON.JSONObject();
            obj["Type"] = loginType.ToString();

            // An empty or null key is omitted, so an Anon credential serialises as just
            // {"Type":"Anon"} and reads back with loginKey empty.
            if(!string.IsNullOrEmpty(loginKey))
            {
                obj["Key"] = loginKey;
            }

            return obj;
        }
    }
}
