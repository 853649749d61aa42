// Stand-in for Firebase's Firebase.Auth.FirebaseUser: an account of the sign-in stand-in (FirebaseAuth): its id,
// the providers linked to it (email "password", "facebook.com") and linking a credential.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public sealed class FirebaseUser
    {
        readonly FirebaseAuth auth;
        /// <summary>
        /// Firebase's FirebaseUser has a public Email property and keeps no password, but here the
        /// email, password and Facebook token are internal fields.
        /// </summary>
        internal string Email;
        internal string Password;
        internal string Facebook;

        internal FirebaseUser(FirebaseAuth auth, string userId)
        {
            this.auth = auth;
            UserId = userId;
        }

        public string UserId { get; private set; }

        /// <summary>
        /// Internal in this stub, while Firebase's FirebaseUser has a public IsAnonymous.
        /// </summary>
        internal bool IsAnonymous
        {
            get { return Email == null && Facebook == null; }
        }

        public IEnumerable<IUserInfo> ProviderData
        {
            get
            {
                var providers = new List<IUserInfo>();
                if (Email != null) providers.Add(new UserInfo("password", Email));
                if (Facebook != null) providers.Add(new UserInfo("facebook.com", Facebook));
                return providers;
            }
        }

        public Task<FirebaseUser> LinkWithCredentialAsync(Credential credential)
        {
            return auth.Link(this, credential);
        }

        internal Dictionary<string, object> Saved()
        {
            var saved = new Dictionary<string, object>();
            if (Email != null) saved["Email"] = Email;
            if (Password != null) saved["Password"] = Password;
            if (Facebook != null) saved["Facebook"] = Facebook;
            return saved;
        }

        internal static FirebaseUser Load(FirebaseAuth auth, string userId, Dictionary<string, object> saved)
        {
            return new FirebaseUser(auth, userId)
            {
                Email = saved.TryGetValue("Email", out object email) ? (string)email : null,
                Password = saved.TryGetValue("Password", out object password) ? (string)password : null,
                Facebook = saved.TryGetValue("Facebook", out object facebook) ? (string)facebook : null,
            };
        }
    }
}
