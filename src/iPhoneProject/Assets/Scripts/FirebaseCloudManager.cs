/*
 * A plain class, not a MonoBehaviour, so Unity never calls its Start or Update.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase;
using Firebase.Auth;
using Firebase.Unity.Editor;
using Firebase.Database;

using UnityEngine.Networking;


public class FirebaseCloudManager
{
    public FirebaseCloudManager()
    {
        
    }

    void Start()
    {
    	
    }

    void Update()
    {

    }
}
