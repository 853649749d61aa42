// Stand-in for Firebase's Firebase.Auth.EmailAuthProvider: the credential of an email and password.
namespace Firebase.Auth
{
    public static class EmailAuthProvider
    {
        public static Credential GetCredential(string email, string password)
        {
            return new Credential(email, password, null);
        }
    }
}
