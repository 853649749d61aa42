// The Firebase stand-in's own part (not a Firebase API): the IUserInfo of a provider linked to a FirebaseUser.
namespace Firebase.Auth
{
    internal sealed class UserInfo : IUserInfo
    {
        public UserInfo(string providerId, string userId)
        {
            ProviderId = providerId;
            UserId = userId;
        }

        public string ProviderId { get; private set; }
        public string UserId { get; private set; }
    }
}
