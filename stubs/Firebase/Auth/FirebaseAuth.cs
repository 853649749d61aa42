// Stand-in for Firebase's Firebase.Auth.FirebaseAuth: a plain sign-in service on this machine. The accounts
// (anonymous, email and password, Facebook) and the signed-in user are kept in firebase-auth.json under
// Application.persistentDataPath, so the user stays signed in across starts. Anonymous sign-in gives back the
// signed-in anonymous user, else makes a new one. Faults carry the texts the client looks for ("badly formatted",
// "no user record", "password is invalid"). StateChanged is raised when the signed-in user changes, and once, on the
// loop, after a handler subscribes. Every task is already complete when returned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Auth
{
    public sealed class FirebaseAuth
    {
        const string BadlyFormatted = "The email address is badly formatted.";
        const string NoUserRecord = "There is no user record corresponding to this identifier. The user may have been deleted.";
        const string PasswordInvalid = "The password is invalid or the user does not have a password.";
        const string EmailInUse = "The email address is already in use by another account.";
        const string CredentialInUse = "This credential is already associated with a different user account.";

        static FirebaseAuth instance;
        static readonly Regex emailFormat = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        readonly Dictionary<string, FirebaseUser> users = new Dictionary<string, FirebaseUser>();
        EventHandler stateChanged;

        public static FirebaseAuth DefaultInstance
        {
            get { return instance ?? (instance = new FirebaseAuth()); }
        }

        FirebaseAuth()
        {
            if (!File.Exists(FilePath)) return;
            var saved = (Dictionary<string, object>)JsonTree.Parse(File.ReadAllText(FilePath));
            foreach (KeyValuePair<string, object> account in (Dictionary<string, object>)saved["Users"])
                users[account.Key] = FirebaseUser.Load(this, account.Key, (Dictionary<string, object>)account.Value);
            if (saved.TryGetValue("CurrentUser", out object userId)) CurrentUser = users[(string)userId];
        }

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "firebase-auth.json"); }
        }

        internal static void EndRun()
        {
            instance = null;
        }

        public FirebaseUser CurrentUser { get; private set; }

        public event EventHandler StateChanged
        {
            add
            {
                stateChanged += value;
                FirebaseApp.Later(() =>
                {
                    if (instance == this) value(this, EventArgs.Empty);
                });
            }
            remove { stateChanged -= value; }
        }

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            if (CurrentUser != null && CurrentUser.IsAnonymous) return Task.FromResult(CurrentUser);
            return Task.FromResult(SignIn(NewUser()));
        }

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            if (!emailFormat.IsMatch(email)) return Fault<FirebaseUser>(BadlyFormatted);
            FirebaseUser user = FindByEmail(email);
            if (user == null) return Fault<FirebaseUser>(NoUserRecord);
            if (user.Password != password) return Fault<FirebaseUser>(PasswordInvalid);
            return Task.FromResult(SignIn(user));
        }

        /// <summary>An email credential signs in as SignInWithEmailAndPasswordAsync; a Facebook one signs in the
        /// account linked to that token, made on first use.</summary>
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            if (credential.Email != null) return SignInWithEmailAndPasswordAsync(credential.Email, credential.Password);
            // Any token string is accepted and matched by plain equality, whereas Firebase
            // verifies a Facebook token with Facebook before signing in.
            FirebaseUser user = users.Values.FirstOrDefault(u => u.Facebook == credential.Token);
            if (user == null)
            {
                user = NewUser();
                user.Facebook = credential.Token;
            }
            return Task.FromResult(SignIn(user));
        }

        public Task<IEnumerable<string>> FetchProvidersForEmailAsync(string email)
        {
            if (!emailFormat.IsMatch(email)) return Fault<IEnumerable<string>>(BadlyFormatted);
            IEnumerable<string> providers = FindByEmail(email) == null ? new string[0] : new[] { "password" };
            return Task.FromResult(providers);
        }

        public void SignOut()
        {
            SignIn(null);
        }

        internal Task<FirebaseUser> Link(FirebaseUser user, Credential credential)
        {
            if (credential.Email != null)
            {
                if (!emailFormat.IsMatch(credential.Email)) return Fault<FirebaseUser>(BadlyFormatted);
                if (FindByEmail(credential.Email) != null) return Fault<FirebaseUser>(EmailInUse);
                user.Email = credential.Email.ToLowerInvariant();
                // Any password is stored, even an empty one, whereas Firebase rejects passwords
                // shorter than six characters.
                user.Password = credential.Password;
            }
            else
            {
                if (users.Values.Any(u => u.Facebook == credential.Token)) return Fault<FirebaseUser>(CredentialInUse);
                user.Facebook = credential.Token;
            }
            Save();
            return Task.FromResult(user);
        }

        static Task<T> Fault<T>(string message)
        {
            return Task.FromException<T>(new Exception(message));
        }

        FirebaseUser FindByEmail(string email)
        {
            return users.Values.FirstOrDefault(u => u.Email == email.ToLowerInvariant());
        }

        FirebaseUser NewUser()
        {
            var user = new FirebaseUser(this, Guid.NewGuid().ToString("N").Substring(0, 28));
            users[user.UserId] = user;
            return user;
        }

        FirebaseUser SignIn(FirebaseUser user)
        {
            bool changed = user != CurrentUser;
            CurrentUser = user;
            Save();
            if (changed) stateChanged?.Invoke(this, EventArgs.Empty);
            return user;
        }

        void Save()
        {
            var saved = new Dictionary<string, object>
            {
                { "Users", users.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value.Saved()) },
            };
            if (CurrentUser != null) saved["CurrentUser"] = CurrentUser.UserId;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonTree.Write(saved));
        }
    }
}
