/*
 * Creates and holds the Firebase auth, database, cloud and messaging helpers for the game. Init
 * must run before anything else: it builds all four helpers, and until then IsInitialized is false
 * and both User and InitMessaging would dereference null.
 */
using UnityEngine;
using Firebase.Analytics;
using Firebase.Auth;
using Firebase.Database;
using Firebase;

    public class FirebaseManager {

    public FirebaseAuthManager authManager; 
    public FirebaseDatabaseManager dbManager;
    public FirebaseCloudManager cloudManager;
    public FirebaseMessagingManager messagingManager;

    public FirebaseManager() { }

    public FirebaseUser User { get { return authManager.user; } }
    /// <summary>
    /// True once Init has assigned authManager. Only authManager is checked, because Init assigns
    /// all four helpers together.
    /// </summary>
    public bool IsInitialized() {

        if(authManager == null) {
            return false;
        }

        return true;
    }

    public void Init() {
        authManager = new FirebaseAuthManager();
        dbManager = new FirebaseDatabaseManager();
            cloudManager = new FirebaseCloudManager ();
        messagingManager = new FirebaseMessagingManager(); 
    }

    /// <summary>
    /// Needs Init first, since messagingManager is only created there. The token and any opened
    /// notifications arrive later through the subscribed handlers.
    /// </summary>
    public void InitMessaging() {
        messagingManager.RequestToken();
    }
}
