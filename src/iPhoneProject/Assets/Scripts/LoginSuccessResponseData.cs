/*
 * Bundles the result of a login. Credential fields are taken from a saved dictionary by
 * LocalSaveHandler key names, and the Firebase user and two ids are passed in directly. Nothing
 * changes after construction.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase.Auth;

public class LoginSuccessResponseData
{
    public LoginSuccessResponseData(Dictionary<string, object> _credentials, FirebaseUser _firebaseUser, string _wordUser, string _userId)
    {
        // A key missing from the dictionary gives string.Empty rather than null. A stored null
        // passes through as null, and a stored non-string throws InvalidCastException.
        authMode = _credentials.ContainsKey(LocalSaveHandler.AUTH_MODE_KEY) ? (string) _credentials[LocalSaveHandler.AUTH_MODE_KEY] : string.Empty;
        userEmail = _credentials.ContainsKey(LocalSaveHandler.USER_ACCOUNT_KEY) ? (string) _credentials[LocalSaveHandler.USER_ACCOUNT_KEY] : string.Empty;
        userPass = _credentials.ContainsKey(LocalSaveHandler.USER_PASSWORD_KEY) ? (string) _credentials[LocalSaveHandler.USER_PASSWORD_KEY] : string.Empty;
        userFbCreds = _credentials.ContainsKey(LocalSaveHandler.USER_FB_CREDS_KEY) ? (string) _credentials[LocalSaveHandler.USER_FB_CREDS_KEY] : string.Empty;
        userFbID = _credentials.ContainsKey(LocalSaveHandler.USER_FB_ID_KEY) ? (string) _credentials[LocalSaveHandler.USER_FB_ID_KEY] : string.Empty;

        // These three are kept exactly as passed, with no null check.
        firebaseUser = _firebaseUser;
        wordUser = _wordUser;
        userId = _userId;
    }


    public string authMode { get; private set; }
    public string userEmail { get; private set; }
    public string userPass { get; private set; }
    public string userFbCreds { get; private set; }
    public string userFbID { get; private set; }
    public FirebaseUser firebaseUser { get; private set; }
    public string wordUser { get; private set; }
    public string userId { get; private set; }
}
