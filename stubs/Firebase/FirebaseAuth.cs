// Stands in for Firebase Authentication (Firebase.Auth) with Facebook sign-in: a Facebook token handed out by
// the Facebook stand-in signs in a Firebase user whose id follows from the Facebook account (the same account
// gets the same user id). The signed-in user is kept in a file of the data folder, so a second start is still
// signed in. StateChanged handlers run at a later frame: once when added, then at each sign-in and sign-out.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Facebook.Unity;
using StandIns;
using UnityEngine;

namespace Firebase.Auth
{
    public class Credential
    {
        internal readonly string FacebookToken;

        internal Credential(string facebookToken) { FacebookToken = facebookToken; }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken) => new Credential(accessToken);
    }

    public class FirebaseUser
    {
        public string UserId { get; }
        public string DisplayName { get; }
        internal readonly string FacebookId;

        internal FirebaseUser(string userId, string displayName, string facebookId)
        {
            UserId = userId;
            DisplayName = displayName;
            FacebookId = facebookId;
        }
    }

    public class FirebaseAuth
    {
        const string UserFile = "firebase_auth_user.txt";

        static FirebaseAuth defaultInstance;

        public static FirebaseAuth DefaultInstance => defaultInstance ??= new FirebaseAuth();

        internal static void Restart() => defaultInstance = null;

        EventHandler stateChanged;

        public FirebaseUser CurrentUser { get; private set; }

        FirebaseAuth()
        {
            string[] saved = LocalFiles.Read(UserFile)?.Split('\n');
            if (saved != null && saved.Length >= 3)
                CurrentUser = new FirebaseUser(saved[0], saved[1], saved[2]);
        }

        public event EventHandler StateChanged
        {
            add
            {
                stateChanged += value;
                Later.Run(() => value(this, EventArgs.Empty));
            }
            remove { stateChanged -= value; }
        }

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            if (credential == null || !FB.TryGetAccount(credential.FacebookToken, out string facebookId, out string name))
            {
                Debug.Log("Firebase Auth: sign-in refused, the Facebook token is not valid");
                return Task.FromException<FirebaseUser>(new InvalidOperationException("The supplied auth credential is malformed or has expired."));
            }
            CurrentUser = new FirebaseUser(UserIdFor(facebookId), name, facebookId);
            LocalFiles.Write(UserFile, CurrentUser.UserId + "\n" + CurrentUser.DisplayName + "\n" + facebookId);
            Debug.Log("Firebase Auth: signed in " + CurrentUser.UserId + " (" + name + ")");
            RaiseStateChanged();
            return Task.FromResult(CurrentUser);
        }

        public void SignOut()
        {
            if (CurrentUser == null) return;
            CurrentUser = null;
            LocalFiles.Delete(UserFile);
            Debug.Log("Firebase Auth: signed out");
            RaiseStateChanged();
        }

        void RaiseStateChanged()
        {
            Later.Run(() => stateChanged?.Invoke(this, EventArgs.Empty));
        }

        // A 28-character id, like Firebase's, that follows from the Facebook account.
        static string UserIdFor(string facebookId)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("facebook:" + facebookId));
            return Convert.ToBase64String(hash).Replace('+', 'x').Replace('/', 'y').Substring(0, 28);
        }
    }
}
