/*
 * Wraps Firebase Auth behind callback-based sign-in and account-check methods. The constructor
 * subscribes to the default auth instance's StateChanged event, and each sign-in continuation
 * records the signed-in user through setUser before calling the caller's callbacks. The anonymous,
 * Facebook and email sign-ins then hand the user id to GameManager's save-state manager to check
 * or write default account data, and success is reported only after that step. The credential and
 * email checks return an AccountStatus instead of a user.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Firebase;
using Firebase.Auth;
using Firebase.Unity.Editor;
using Firebase.Database;

using UnityEngine.Networking;

public class FirebaseAuthManager
{
    /// <summary>
    /// Current signed-in user, or null. It is changed only through setUser, so it can lag behind
    /// auth.CurrentUser until an event or sign-in continuation runs.
    /// </summary>
    public FirebaseUser user;
    private string userId;
    FirebaseAuth auth;

    public FirebaseAuthManager()
    {
        InitializeFirebase();
    }

    /// <summary>
    /// Stays false from construction until the first StateChanged event arrives, whether that event
    /// reports a user or null.
    /// </summary>
    public bool hasFinishedInitializing { get; private set; }

    void InitializeFirebase()
    {
        hasFinishedInitializing = false;
        auth = FirebaseAuth.DefaultInstance;
        // Subscribing before setUser(null) means later sign-ins and sign-outs keep the user and
        // userId fields updated.
        auth.StateChanged += AuthStateChanged;
        setUser(null);
    }

    // Track login state
    void AuthStateChanged(object sender, System.EventArgs eventArgs)
    {
        setUser(auth.CurrentUser);
        hasFinishedInitializing = true;
    }

    /// <summary>
    /// Replaces the stored user only when the user id changes. Null to null does nothing, and
    /// signing in again with the same id keeps the earlier FirebaseUser object.
    /// </summary>
    void setUser(FirebaseUser newUser)
    {
        string newUserId = newUser?.UserId;
        if (newUserId != userId)
        {
            user = newUser;
            userId = newUser?.UserId;
        }
    }

    // Lets you log in as an anonymous user
    public void CreateAnonymousAccount(Action<FirebaseUser> _onSuccess, Action<string> _onFail)
    {
        // Every failure path logs the error and passes its message to _onFail. Success stores the
        // user and passes it to _onSuccess.
        auth.SignInAnonymouslyAsync().ContinueWith(task => {
            if (task.IsCanceled) {
                BLLogger.LogError("SignInAnonymouslyAsync was canceled.");  
                _onFail.Invoke("SignInAnonymouslyAsync was canceled.");
                return;
            }
            if (task.IsFaulted) {
                BLLogger.LogError("SignInAnonymouslyAsync encountered an error: " + task.Exception);
                _onFail.Invoke("SignInAnonymouslyAsync encountered an error: " + task.Exception);
                return;
            }
            FirebaseUser ouser = task.Result;
            setUser(ouser);
            _onSuccess.Invoke(ouser);
        });
    }

    public void SignOut()
    {
        // No callback is given here. The user field is cleared later, when StateChanged reports a
        // null CurrentUser.
        auth.SignOut();
    }

    // Defines a default "create/sign-in" path for an anonymous user
    public void SignInAnonymous(Action<FirebaseUser> _onNewAccount, Action<FirebaseUser, string> _onExistingAccount, Action<string> _onFail) 
    {
        auth.SignInAnonymouslyAsync().ContinueWith(task => {
            if (task.IsCanceled) {
                BLLogger.LogError("SignInAnonymouslyAsync was canceled.");
                _onFail("SignInAnonymouslyAsync was canceled.");
                return;
            }
            if (task.IsFaulted) {
                BLLogger.LogError("SignInAnonymouslyAsync encountered an error: " + task.Exception);
                _onFail("SignInAnonymouslyAsync encountered an error: " + task.Exception);
                return;
            }
            FirebaseUser _user = task.Result;
            setUser(_user);

            // Default-data lookup by user id decides which callback runs: new-account,
            // existing-account (with the stored object) or failure. Both success callbacks receive
            // the user field, which setUser has just updated.
            GameManager.Instance.saveStateManager.CheckDefaultData(_user.UserId, 
                /* isAccountNew==true */() => 
                {
                    _onNewAccount(user);
                }, 
                /* isAccountNew==false*/(existingObj) => 
                {
                    _onExistingAccount(user, existingObj);
                },
                /* CheckDefaultData Fail */ (a, b) => 
                {
                    // The two failure values are joined with one space into the single string
                    // _onFail expects.
                    _onFail(a + " " + b);
                });
        });
    }

    public void SignInFacebook(string accessToken, string userName, string displayName, Action<FirebaseUser> _onSuccess, Action<string> _onFail)
    {
        Firebase.Auth.Credential credential =
            Firebase.Auth.FacebookAuthProvider.GetCredential(accessToken);
        auth.SignInWithCredentialAsync(credential).ContinueWith(task => {
        if (task.IsCanceled) {
            BLLogger.LogError("SignInWithCredentialAsync was canceled.");
            _onFail("error");
            return;
        }
        if (task.IsFaulted) {
            // Both failure paths report only the generic "error" to the caller, and the details go
            // to the log.
            BLLogger.LogException(task.Exception);
            _onFail("error");
            return;
        }
 
        FirebaseUser _user = task.Result;
        setUser(_user);

        // here we will set the default data for the account
        GameManager.Instance.saveStateManager.SetDefaultData(_user.UserId, userName, displayName,
            /* onSuccess */ (_) => 
            { 
                _onSuccess.Invoke(user);
            },
            /* On Default Set Fail */ (a, b) => {
                _onFail(a + " " + b);
            });
        });
    }

    public void SignInEmail(string email, string password, Action<FirebaseUser> _onSuccess, Action<string> _onFail)
    {
        auth.SignInWithEmailAndPasswordAsync(email, password).ContinueWith(task => {

            if (task.IsCanceled) {
                BLLogger.LogError("SignInWithEmailAndPasswordAsync was canceled.");
                _onFail("error");
                return;
            }
            if (task.IsFaulted) {
                BLLogger.LogException(task.Exception);
                _onFail("error");
                return;
            }
            
            FirebaseUser _user = task.Result;
            setUser(_user);

            // Builds the username from a fixed prefix plus a Random.Range value, and reuses it as
            // the display name.
            string randomUsername = "ixsafen" + UnityEngine.Random.Range(50000000, 10000000);
            string randomDisplayName = randomUsername;

            // here we will set the default data for the account
            GameManager.Instance.saveStateManager.SetDefaultData(_user.UserId, randomUsername, randomDisplayName,
                /* onSuccess */ (_) => 
                { 
                    _onSuccess.Invoke(user);
                },
                /* On Default Set Fail */ (a, b) => {
                    _onFail(a + " " + b);
                });
        });
    }

    /// <summary>
    /// Validates by signing in, so valid credentials leave this account signed in and the
    /// StateChanged handler will update the user field.
    /// </summary>
    public  void CheckEmailCredentials(string _userEmail, string _userPass, Action<AccountStatus> _onResult)
    {

        if(string.IsNullOrEmpty(_userEmail)) 
        {
            _onResult(AccountStatus.EmptyEmail);
            return;
        }

        if(string.IsNullOrEmpty(_userPass)) 
        {
            // An empty password is swapped for a generated string, so the sign-in attempt still
            // runs and its error text can classify the account.
            _userPass = string.Empty + UnityEngine.Random.Range(0, 1000000) + " " + UnityEngine.Random.ColorHSV().ToString(); 
        }

        auth.SignInWithEmailAndPasswordAsync(_userEmail, _userPass).ContinueWith(task => 
        {
            if (task.IsCanceled) 
            {
                _onResult(AccountStatus.Unknown);
                return;
            }

            if (task.IsFaulted) 
            {
                // Status comes from substring matches on the exception text. For example, text
                // containing "no user record" maps to AccountDoesNotExist, and any unmatched text
                // maps to Unknown.
                string exceptionString = task.Exception.ToString();
                if(exceptionString.Contains("password is invalid"))
                {
                    _onResult(AccountStatus.IncorrectPassword);
                }
                else if(exceptionString.Contains("no user record"))
                {
                    _onResult(AccountStatus.AccountDoesNotExist);
                }
                else if(exceptionString.Contains("badly formatted"))
                {
                    _onResult(AccountStatus.MalformedEmail);
                }
                else
                {
                    _onResult(AccountStatus.Unknown);
                }
                
                return;
            }

            _onResult(AccountStatus.ValidCredentials);
        });
    }

    public void CheckEmailExists(string _userEmail, Action<AccountStatus> _onResult)
    {
        if(string.IsNullOrEmpty(_userEmail)) 
        {
            _onResult(AccountStatus.EmptyEmail);
            return;
        }
        
        // Checks for an account by the list of sign-in providers registered for the email, without
        // signing in.
        auth.FetchProvidersForEmailAsync(_userEmail).ContinueWith(task => 
        {
            if (task.IsCanceled)
            {
                _onResult(AccountStatus.Unknown);
                return;
            }

            if (task.IsFaulted)
            {
                // Cancellation and faults are both reported as Unknown, so callers cannot tell
                // them apart from each other.
                _onResult(AccountStatus.Unknown);
                return;
            }
                        
            var homies = task.Result as IEnumerable<string>;
            List<string> providers = new List<string>(homies);

            // An empty provider list means no account uses this email.
            if(providers.Count == 0)
            {
                _onResult(AccountStatus.AccountDoesNotExist);
                return;
            }

            _onResult(AccountStatus.AccountDoesExist);
        });
    }

    /// <summary>
    /// Length bounds are inclusive: "ab" (2) fails, "abc" (3) passes, 16 characters pass and 17
    /// fail. The content of the name is not checked.
    /// </summary>
    public static bool ValidateUsername(string proposedName)
    {
        if(proposedName.Length < UsernameLengthMin || proposedName.Length > UsernameLengthMax)
        {
            return false;
        }

        return true;
    }
    public static int UsernameLengthMin { get { return 3; } }
    public static int UsernameLengthMax { get { return 16; } }
}
