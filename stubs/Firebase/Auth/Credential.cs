// Stand-in for Firebase's Firebase.Auth.Credential: an email and password, or a Facebook access token.
namespace Firebase.Auth
{
    public sealed class Credential
    {
        internal readonly string Email;
        internal readonly string Password;
        internal readonly string Token;

        internal Credential(string email, string password, string token)
        {
            Email = email;
            Password = password;
            Token = token;
        }
    }
}
