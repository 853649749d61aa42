/*
 * Bundles a signed-in Firebase user with the game's user id and a WordsUser built from that id and
 * a second string. UserName and DisplayName read and write straight through to the public
 * wordsUser instance, so changes made through either path land on the same object.
 */
using Firebase;
using Firebase.Auth;
using UnityEngine;

public class ServerUserData 
{
    Firebase.Auth.FirebaseUser firebaseUser;
    public WordsUser wordsUser;

    private string userId;

    public ServerUserData(FirebaseUser _firebaseUser, string _wordsUser, string _userId)
    {
        firebaseUser = _firebaseUser;

        userId = _userId;

        // Create the user.
        wordsUser = new WordsUser(this.userId, _wordsUser);
    }

    public string UserId { get { return userId; } }
    
    public string UserName
    {
        get
        {
            return wordsUser.userName;
        }
        set
        {
            wordsUser.userName = value;
        }
    }

    public string DisplayName
    {
        get
        {
            return wordsUser.displayName;
        }
        set
        {
            wordsUser.displayName = value;
        }
    }
}
