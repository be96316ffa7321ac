// Stand-in for Firebase Authentication (namespace Firebase.Auth, the Unity SDK's older API with the
// delegate-based phone verification). A plain local account store, no network:
//   * SignInAnonymouslyAsync creates a new user with a fresh random 28-character id.
//   * Custom token form: the token IS the user id to sign in as (e.g. the game server stand-in mints
//     "abc123" for user "abc123"). Empty, whitespace-holding or over-128-character tokens are refused.
//   * ID token form: FirebaseUser.TokenAsync answers the user id itself.
//   * Phone: VerifyPhoneNumber needs an E.164 number (+, country code, 7-15 digits; spaces, dashes and
//     brackets are dropped), "sends" a random 6-digit code that PhoneAuthProvider.LastSmsCode (and
//     LastSmsPhoneNumber / LastVerificationId) expose, and calls codeSent(verificationId, token).
//     GetCredential(verificationId, code) throws FirebaseException when the id is unknown or the code wrong.
//   * Facebook: FacebookAuthProvider.GetCredential takes a token made by the Facebook.Unity stand-in
//     ("fbtoken-<facebook user id>"); any other token gives a credential that sign-in refuses.
//   * Signing in with a credential picks the user that credential was linked to; failing that, a user
//     whose id is derived from the phone number / Facebook user id, so it is the same one every run.
//   * The users and their links are kept in the file DSTORE_FIREBASE (unset: firebase.json in
//     Application.persistentDataPath), read before each sign-in or link and written after it, so every device
//     that uses the file sees the same accounts: a number linked on one device signs in to that user on another.
// Every *Async method returns a task that is already complete (faulted with a FirebaseException on error).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PluginStandIns;
using UnityEngine;

namespace Firebase.Auth
{
    public enum AuthError
    {
        None = 0,
        Failure,
        InvalidCustomToken,
        InvalidCredential,
        UserDisabled,
        ProviderAlreadyLinked,
        NoSuchProvider,
        CredentialAlreadyInUse,
        NoSignedInUser,
        InvalidPhoneNumber,
        MissingPhoneNumber,
        InvalidVerificationCode,
        MissingVerificationCode,
        InvalidVerificationId,
        MissingVerificationId,
        SessionExpired
    }

    public interface IUserInfo
    {
        string DisplayName { get; }
        string Email { get; }
        Uri PhotoUrl { get; }
        string ProviderId { get; }
        string UserId { get; }
    }

    /// <summary>One provider linked to a user: its provider id and the user's id at that provider.</summary>
    internal sealed class ProviderUserInfo : IUserInfo
    {
        public ProviderUserInfo(string providerId, string userId, string displayName)
        {
            ProviderId = providerId;
            UserId = userId;
            DisplayName = displayName ?? string.Empty;
        }

        public string DisplayName { get; private set; }
        public string Email { get { return string.Empty; } }
        public Uri PhotoUrl { get { return null; } }
        public string ProviderId { get; private set; }
        public string UserId { get; private set; }
    }

    /// <summary>A sign-in credential: which provider and whom it names there.</summary>
    public class Credential : IDisposable
    {
        internal Credential(string provider, string subject, string displayName, bool valid)
        {
            Provider = provider;
            Subject = subject;
            DisplayName = displayName;
            Valid = valid;
        }

        /// <summary>"phone" or "facebook.com".</summary>
        public string Provider { get; private set; }

        internal string Subject { get; private set; }
        internal string DisplayName { get; private set; }
        internal bool Valid { get; private set; }
        internal string LinkKey { get { return Provider + "|" + Subject; } }

        public bool IsValid() { return Valid; }

        public void Dispose() { }

        public override string ToString()
        {
            return "Credential(" + Provider + (Valid ? ": " + Subject : ": invalid") + ")";
        }
    }

    public sealed class FirebaseUser : IUserInfo
    {
        internal readonly List<ProviderUserInfo> providers = new List<ProviderUserInfo>();
        readonly FirebaseAuth auth;

        internal FirebaseUser(FirebaseAuth auth, string userId, bool anonymous)
        {
            this.auth = auth;
            UserId = userId;
            IsAnonymous = anonymous;
            PhoneNumber = string.Empty;
            DisplayName = string.Empty;
        }

        public string UserId { get; private set; }
        public string ProviderId { get { return "firebase"; } }
        public string DisplayName { get; internal set; }
        public string Email { get { return string.Empty; } }
        public Uri PhotoUrl { get { return null; } }
        public string PhoneNumber { get; internal set; }
        public bool IsAnonymous { get; internal set; }

        /// <summary>The providers linked to this user (empty for a guest).</summary>
        public IEnumerable<IUserInfo> ProviderData
        {
            get { return providers.ConvertAll(p => (IUserInfo)p); }
        }

        /// <summary>The ID token; in this stand-in it is the user id itself.</summary>
        public Task<string> TokenAsync(bool forceRefresh)
        {
            if (!IsSignedIn) return FirebaseAuth.Fail<string>(AuthError.NoSignedInUser, "This user is not signed in.");
            return Task.FromResult(UserId);
        }

        /// <summary>Adds a provider (phone, Facebook) to this user, so that credential signs in to it from now on.</summary>
        public Task<FirebaseUser> LinkWithCredentialAsync(Credential credential)
        {
            if (!IsSignedIn) return FirebaseAuth.Fail<FirebaseUser>(AuthError.NoSignedInUser, "This user is not signed in.");
            if (credential == null || !credential.IsValid())
                return FirebaseAuth.Fail<FirebaseUser>(AuthError.InvalidCredential, "The supplied auth credential is malformed or has expired.");
            auth.Load();
            string owner;
            if (auth.links.TryGetValue(credential.LinkKey, out owner))
            {
                if (owner == UserId)
                    return FirebaseAuth.Fail<FirebaseUser>(AuthError.ProviderAlreadyLinked, "User has already been linked to the given provider.");
                return FirebaseAuth.Fail<FirebaseUser>(AuthError.CredentialAlreadyInUse, "This credential is already associated with a different user account.");
            }
            if (providers.Exists(p => p.ProviderId == credential.Provider))
                return FirebaseAuth.Fail<FirebaseUser>(AuthError.ProviderAlreadyLinked, "User has already been linked to the given provider.");
            auth.Link(this, credential);
            auth.Save();
            Debug.Log("[Firebase Auth] linked " + credential + " to user " + UserId);
            return Task.FromResult(this);
        }

        bool IsSignedIn { get { return ReferenceEquals(auth.CurrentUser, this); } }

        public override string ToString() { return "FirebaseUser(" + UserId + ")"; }
    }

    public sealed class FirebaseAuth : IDisposable
    {
        static readonly Dictionary<FirebaseApp, FirebaseAuth> instances = new Dictionary<FirebaseApp, FirebaseAuth>();
        const string IdChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        internal readonly Dictionary<string, FirebaseUser> users = new Dictionary<string, FirebaseUser>();
        internal readonly Dictionary<string, string> links = new Dictionary<string, string>();
        FirebaseUser currentUser;

        FirebaseAuth(FirebaseApp app) { App = app; }

        public static FirebaseAuth DefaultInstance { get { return GetAuth(FirebaseApp.DefaultInstance); } }

        public static FirebaseAuth GetAuth(FirebaseApp app)
        {
            FirebaseAuth auth;
            if (!instances.TryGetValue(app, out auth))
            {
                auth = new FirebaseAuth(app);
                instances[app] = auth;
            }
            return auth;
        }

        public FirebaseApp App { get; private set; }

        public FirebaseUser CurrentUser { get { return currentUser; } }

        /// <summary>Raised when a user signs in or out.</summary>
        public event EventHandler StateChanged;

        /// <summary>Raised when the signed-in user's ID token changes (on sign-in and sign-out here).</summary>
        public event EventHandler IdTokenChanged;

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            Load();
            var user = new FirebaseUser(this, NewUserId(), true);
            users[user.UserId] = user;
            Save();
            SetCurrent(user);
            Debug.Log("[Firebase Auth] signed in anonymously as " + user.UserId);
            return Task.FromResult(user);
        }

        /// <summary>Signs in as the user the token names: the token is the user id (see the top of this file).</summary>
        public Task<FirebaseUser> SignInWithCustomTokenAsync(string token)
        {
            if (string.IsNullOrEmpty(token) || token.Length > 128 || HasWhiteSpace(token))
                return Fail<FirebaseUser>(AuthError.InvalidCustomToken, "The custom token format is incorrect.");
            Load();
            FirebaseUser user;
            if (!users.TryGetValue(token, out user))
            {
                user = new FirebaseUser(this, token, false);
                users[token] = user;
                Save();
            }
            SetCurrent(user);
            Debug.Log("[Firebase Auth] signed in with custom token as " + user.UserId);
            return Task.FromResult(user);
        }

        /// <summary>Signs in as the user linked to the credential, or a user stable for it.</summary>
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            if (credential == null || !credential.IsValid())
                return Fail<FirebaseUser>(AuthError.InvalidCredential, "The supplied auth credential is malformed or has expired.");
            Load();
            FirebaseUser user;
            string owner;
            if (links.TryGetValue(credential.LinkKey, out owner) && users.TryGetValue(owner, out user))
            {
                SetCurrent(user);
            }
            else
            {
                string id = StableUserId(credential.LinkKey);
                if (!users.TryGetValue(id, out user))
                {
                    user = new FirebaseUser(this, id, false);
                    users[id] = user;
                }
                user.IsAnonymous = false;
                if (!user.providers.Exists(p => p.ProviderId == credential.Provider)) Link(user, credential);
                Save();
                SetCurrent(user);
            }
            Debug.Log("[Firebase Auth] signed in with " + credential + " as " + user.UserId);
            return Task.FromResult(user);
        }

        public void Dispose() { }

        internal void Link(FirebaseUser user, Credential credential)
        {
            user.providers.Add(new ProviderUserInfo(credential.Provider, credential.Subject, credential.DisplayName));
            links[credential.LinkKey] = user.UserId;
            user.IsAnonymous = false;
            if (credential.Provider == PhoneAuthProvider.ProviderId) user.PhoneNumber = credential.Subject;
            if (string.IsNullOrEmpty(user.DisplayName) && !string.IsNullOrEmpty(credential.DisplayName)) user.DisplayName = credential.DisplayName;
        }

        static string StorePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DSTORE_FIREBASE");
                return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, "firebase.json") : path;
            }
        }

        /// <summary>Takes in the users of the file, each with its providers ([provider, subject, name]), and their links.</summary>
        internal void Load()
        {
            if (!File.Exists(StorePath)) return;
            foreach (var stored in JsonSerializer.Deserialize<List<StoredUser>>(File.ReadAllText(StorePath)))
            {
                FirebaseUser user;
                if (!users.TryGetValue(stored.id, out user)) users[stored.id] = user = new FirebaseUser(this, stored.id, stored.anonymous);
                user.IsAnonymous = stored.anonymous;
                user.providers.Clear();
                foreach (var p in stored.providers) Link(user, new Credential(p[0], p[1], p[2], true));
            }
        }

        internal void Save()
        {
            var stored = users.Values.Select(u => new StoredUser { id = u.UserId, anonymous = u.IsAnonymous, providers = u.providers.Select(p => new[] { p.ProviderId, p.UserId, p.DisplayName }).ToList() });
            File.WriteAllText(StorePath, JsonSerializer.Serialize(stored.ToList()));
        }

        sealed class StoredUser
        {
            public string id { get; set; }
            public bool anonymous { get; set; }
            public List<string[]> providers { get; set; }
        }

        void SetCurrent(FirebaseUser user)
        {
            bool changed = !ReferenceEquals(currentUser, user);
            currentUser = user;
            if (IdTokenChanged != null) IdTokenChanged(this, EventArgs.Empty);
            if (changed && StateChanged != null) StateChanged(this, EventArgs.Empty);
        }

        internal static Task<T> Fail<T>(AuthError error, string message)
        {
            Debug.Log("[Firebase Auth] " + error + ": " + message);
            return Task.FromException<T>(new FirebaseException((int)error, message));
        }

        static bool HasWhiteSpace(string s)
        {
            foreach (char c in s) if (char.IsWhiteSpace(c)) return true;
            return false;
        }

        string NewUserId()
        {
            string id;
            do { id = RandomNumberGenerator.GetString(IdChars, 28); } while (users.ContainsKey(id));
            return id;
        }

        /// <summary>A 28-character id computed from the provider and the provider's user: the same input, the same id.</summary>
        static string StableUserId(string linkKey)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("dstore-standin|" + linkKey));
            var sb = new StringBuilder(28);
            for (int i = 0; i < 28; i++) sb.Append(IdChars[hash[i] % IdChars.Length]);
            return sb.ToString();
        }

        internal static void ResetStandIn()
        {
            instances.Clear();
        }
    }

    /// <summary>Hands a resend request back to VerifyPhoneNumber for the same number.</summary>
    public sealed class ForceResendingToken
    {
        internal ForceResendingToken(string phoneNumber) { PhoneNumber = phoneNumber; }

        internal string PhoneNumber { get; private set; }
    }

    public sealed class PhoneAuthProvider
    {
        public const string ProviderId = "phone";

        public delegate void VerificationCompleted(Credential credential);
        public delegate void VerificationFailed(string error);
        public delegate void CodeSent(string verificationId, ForceResendingToken forceResendingToken);
        public delegate void CodeAutoRetrievalTimeOut(string verificationId);

        sealed class Verification
        {
            public string phoneNumber;
            public string code;
        }

        static readonly Dictionary<FirebaseAuth, PhoneAuthProvider> providers = new Dictionary<FirebaseAuth, PhoneAuthProvider>();
        static readonly Dictionary<string, Verification> verifications = new Dictionary<string, Verification>();
        static readonly Regex E164 = new Regex(@"^\+[1-9][0-9]{6,14}$");

        /// <summary>The code in the last "SMS" sent (for a test or the host to type in).</summary>
        public static string LastSmsCode { get; private set; }

        /// <summary>The number the last "SMS" went to, as the stand-in normalised it.</summary>
        public static string LastSmsPhoneNumber { get; private set; }

        /// <summary>The verification id handed to codeSent with the last "SMS".</summary>
        public static string LastVerificationId { get; private set; }

        readonly FirebaseAuth auth;

        PhoneAuthProvider(FirebaseAuth auth) { this.auth = auth; }

        public static PhoneAuthProvider GetInstance(FirebaseAuth auth)
        {
            if (auth == null) throw new ArgumentNullException("auth");
            PhoneAuthProvider provider;
            if (!providers.TryGetValue(auth, out provider))
            {
                provider = new PhoneAuthProvider(auth);
                providers[auth] = provider;
            }
            return provider;
        }

        /// <summary>
        /// Checks the number, "sends" a 6-digit code (LastSmsCode) and calls codeSent; failed gets the reason
        /// for a bad number. timeout is called with the verification id after autoVerifyTimeOutMs of game time
        /// (no automatic SMS reading here); the code stays usable after that.
        /// </summary>
        public void VerifyPhoneNumber(string phoneNumber, uint autoVerifyTimeOutMs, ForceResendingToken forceResendingToken,
            VerificationCompleted verificationCompleted, VerificationFailed verificationFailed,
            CodeSent codeSent, CodeAutoRetrievalTimeOut codeAutoRetrievalTimeOut)
        {
            string number = Normalize(phoneNumber);
            if (string.IsNullOrEmpty(number))
            {
                Failed(verificationFailed, "Missing phone number.");
                return;
            }
            if (!E164.IsMatch(number))
            {
                Failed(verificationFailed, "The format of the phone number provided is incorrect: '" + phoneNumber +
                    "'. Use E.164: [+][country code][subscriber number], e.g. +886912345678.");
                return;
            }
            if (forceResendingToken != null && forceResendingToken.PhoneNumber != number)
            {
                Failed(verificationFailed, "The resend token was issued for another phone number.");
                return;
            }

            string verificationId = "verify-" + RandomNumberGenerator.GetHexString(24, true);
            string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            verifications[verificationId] = new Verification { phoneNumber = number, code = code };
            LastSmsCode = code;
            LastSmsPhoneNumber = number;
            LastVerificationId = verificationId;
            Debug.Log("[Firebase Auth] SMS to " + number + ": verification code " + code);

            if (codeSent != null) codeSent(verificationId, new ForceResendingToken(number));
            if (codeAutoRetrievalTimeOut != null)
            {
                PluginRunner.After(autoVerifyTimeOutMs / 1000f, () => codeAutoRetrievalTimeOut(verificationId));
            }
        }

        /// <summary>The phone credential for a verification id and the code the player typed; throws when they do not match.</summary>
        public Credential GetCredential(string verificationId, string verificationCode)
        {
            if (string.IsNullOrEmpty(verificationId))
                throw new FirebaseException((int)AuthError.MissingVerificationId, "The verification id is missing.");
            if (string.IsNullOrEmpty(verificationCode))
                throw new FirebaseException((int)AuthError.MissingVerificationCode, "The verification code is missing.");
            Verification verification;
            if (!verifications.TryGetValue(verificationId, out verification))
                throw new FirebaseException((int)AuthError.InvalidVerificationId, "The verification id is not known; request a new code.");
            if (verification.code != verificationCode.Trim())
                throw new FirebaseException((int)AuthError.InvalidVerificationCode, "The SMS verification code is invalid.");
            return new Credential(ProviderId, verification.phoneNumber, null, true);
        }

        static void Failed(VerificationFailed verificationFailed, string message)
        {
            Debug.Log("[Firebase Auth] phone verification failed: " + message);
            if (verificationFailed != null) verificationFailed(message);
        }

        static string Normalize(string phoneNumber)
        {
            if (phoneNumber == null) return null;
            var sb = new StringBuilder();
            foreach (char c in phoneNumber)
            {
                if (c == ' ' || c == '-' || c == '(' || c == ')' || c == '.') continue;
                sb.Append(c);
            }
            return sb.ToString();
        }

        internal static void ResetStandIn()
        {
            providers.Clear();
            verifications.Clear();
            LastSmsCode = null;
            LastSmsPhoneNumber = null;
            LastVerificationId = null;
        }
    }

    public static class FacebookAuthProvider
    {
        public const string ProviderId = "facebook.com";

        /// <summary>The credential for a Facebook access token made by the Facebook.Unity stand-in; other tokens are refused at sign-in.</summary>
        public static Credential GetCredential(string accessToken)
        {
            string facebookUserId;
            bool valid = Facebook.Unity.AccessToken.TryReadStandInToken(accessToken, out facebookUserId);
            return new Credential(ProviderId, valid ? facebookUserId : string.Empty, null, valid);
        }
    }
}
