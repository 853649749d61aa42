// Stand-in for Firebase's Firebase.Auth.IUserInfo: a provider linked to an account and the account's id there.
namespace Firebase.Auth
{
    public interface IUserInfo
    {
        string ProviderId { get; }
        string UserId { get; }
    }
}
