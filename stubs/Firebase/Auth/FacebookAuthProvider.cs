// Stand-in for Firebase's Firebase.Auth.FacebookAuthProvider: the credential of a Facebook access token (the
// sign-in stand-in keys the Facebook account by the token).
namespace Firebase.Auth
{
    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken)
        {
            return new Credential(null, null, accessToken);
        }
    }
}
