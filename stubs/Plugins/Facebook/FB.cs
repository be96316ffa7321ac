// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): FB.Init / ActivateApp / login /
// logout / AppRequest, AccessToken and the result interfaces. It never touches the network.
// Login signs in as FacebookTestUser (configurable statics, see below): the access token is
// "fbtoken-<FacebookTestUser.UserId>", the same token every login for that user, and the Firebase.Auth
// stand-in's FacebookAuthProvider reads the Facebook user id back from it. Set
// FacebookTestUser.CancelLogin to have the player cancel the login dialog.
// Callbacks are called before the FB method returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    /// <summary>The Facebook account the stand-in's login dialog signs in as. Tests and the host may change it.</summary>
    public static class FacebookTestUser
    {
        public const string DefaultUserId = "100000000000001";
        public const string DefaultName = "Test User";

        /// <summary>The Facebook user id (digits, as Facebook's are). The access token is "fbtoken-" + UserId.</summary>
        public static string UserId = DefaultUserId;

        public static string Name = DefaultName;

        /// <summary>When true the login dialog is cancelled by the player: the result has Cancelled set and no token.</summary>
        public static bool CancelLogin;

        internal static void Reset()
        {
            UserId = DefaultUserId;
            Name = DefaultName;
            CancelLogin = false;
        }
    }

    public class AccessToken
    {
        internal const string StandInPrefix = "fbtoken-";

        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh)
        {
            if (string.IsNullOrEmpty(tokenString)) throw new ArgumentNullException("tokenString");
            if (string.IsNullOrEmpty(userId)) throw new ArgumentNullException("userId");
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions == null ? new List<string>() : permissions.ToList();
            LastRefresh = lastRefresh;
        }

        /// <summary>The token of the logged-in user, or null.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
        public string UserId { get; private set; }
        public DateTime? LastRefresh { get; private set; }

        /// <summary>Reads the Facebook user id out of a token this stand-in made ("fbtoken-&lt;user id&gt;").</summary>
        internal static bool TryReadStandInToken(string token, out string userId)
        {
            userId = null;
            if (string.IsNullOrEmpty(token) || !token.StartsWith(StandInPrefix, StringComparison.Ordinal)) return false;
            userId = token.Substring(StandInPrefix.Length);
            return userId.Length > 0;
        }

        public override string ToString()
        {
            return "AccessToken(user " + UserId + ", expires " + ExpirationTime.ToString("u") + ", permissions " + string.Join(",", Permissions) + ")";
        }
    }

    /// <summary>One result object for every kind of call; the fields that do not apply stay null.</summary>
    internal sealed class StandInResult : ILoginResult, IAppRequestResult
    {
        public StandInResult(Dictionary<string, object> dictionary, string error, bool cancelled)
        {
            Error = error;
            Cancelled = cancelled;
            var d = dictionary ?? new Dictionary<string, object>();
            if (error != null) d["error"] = error;
            if (cancelled) d["cancelled"] = true;
            ResultDictionary = d;
            RawResult = JsonSerializer.Serialize(d);
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
        public AccessToken AccessToken { get; set; }
        public string RequestID { get; set; }
        public IEnumerable<string> To { get; set; }

        public override string ToString() { return RawResult; }
    }

    public static class FB
    {
        const int MaxRequestDataLength = 255;
        const int TokenLifetimeDays = 60;
        static int callbackId;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            if (!IsInitialized) Debug.Log("[Facebook] initialized");
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp()
        {
            // Before FB.Init this stub only logs an error and returns, while the Facebook SDK
            // throws a NullReferenceException when a call comes before initialization.
            if (!CheckInit("ActivateApp")) return;
            Debug.Log("[Facebook] app activated");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogOut()
        {
            if (AccessToken.CurrentAccessToken != null) Debug.Log("[Facebook] logged out user " + AccessToken.CurrentAccessToken.UserId);
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>Sends a game request from the logged-in user to the given Facebook user ids.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            string error = null;
            var recipients = to == null ? new List<string>() : to.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            if (excludeIds != null) recipients.RemoveAll(id => excludeIds.Contains(id));

            // Calling before FB.Init gives an error result here, whereas the Facebook SDK throws
            // instead of calling back.
            if (!IsInitialized) error = "FB.Init() has not been called.";
            else if (!IsLoggedIn) error = "A game request needs a logged-in user.";
            else if (string.IsNullOrEmpty(message)) error = "A game request needs a message.";
            else if (data != null && data.Length > MaxRequestDataLength) error = "The request data is longer than " + MaxRequestDataLength + " characters.";
            else if (maxRecipients.HasValue && maxRecipients.Value < 1) error = "maxRecipients must be at least 1.";
            else if (maxRecipients.HasValue && recipients.Count > maxRecipients.Value) error = "More recipients than maxRecipients (" + maxRecipients.Value + ").";
            else if (recipients.Contains(AccessToken.CurrentAccessToken.UserId)) error = "A game request cannot be sent to oneself.";

            StandInResult result;
            if (error != null)
            {
                Debug.Log("[Facebook] app request failed: " + error);
                result = new StandInResult(Dictionary(), error, false);
            }
            else if (recipients.Count == 0)
            {
                // No one given and no one chosen in the friend selector: the player closed it.
                Debug.Log("[Facebook] app request cancelled: no recipients");
                result = new StandInResult(Dictionary(), null, true);
            }
            else
            {
                string requestId = RandomNumberGenerator.GetInt32(100000, 1000000).ToString() + RandomNumberGenerator.GetInt32(0, 1000000000).ToString("D9");
                var d = Dictionary();
                d["request"] = requestId;
                d["to"] = string.Join(",", recipients);
                result = new StandInResult(d, null, false) { RequestID = requestId, To = recipients };
                Debug.Log("[Facebook] app request " + requestId + " from " + AccessToken.CurrentAccessToken.UserId + " to " + string.Join(",", recipients) +
                    ": \"" + (title ?? "") + "\" \"" + message + "\"" + (string.IsNullOrEmpty(data) ? "" : " data " + data));
            }
            if (callback != null) callback(result);
        }

        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            StandInResult result;
            // An uninitialized call gives an error result through the callback in this stub,
            // whereas the Facebook SDK throws.
            if (!IsInitialized)
            {
                result = new StandInResult(Dictionary(), "FB.Init() has not been called.", false);
            }
            else if (FacebookTestUser.CancelLogin)
            {
                Debug.Log("[Facebook] login cancelled");
                result = new StandInResult(Dictionary(), null, true);
            }
            else if (string.IsNullOrEmpty(FacebookTestUser.UserId))
            {
                result = new StandInResult(Dictionary(), "No Facebook test user is set.", false);
            }
            else
            {
                // This stub grants every requested permission, so declined_permissions is always
                // empty; in the Facebook SDK the player can decline some, and the token lists only
                // those granted.
                var granted = new List<string> { "public_profile" };
                if (permissions != null)
                {
                    foreach (var p in permissions) if (!string.IsNullOrEmpty(p) && !granted.Contains(p)) granted.Add(p);
                }
                DateTime now = DateTime.UtcNow;
                var token = new AccessToken(AccessToken.StandInPrefix + FacebookTestUser.UserId, FacebookTestUser.UserId,
                    now.AddDays(TokenLifetimeDays), granted, now);
                AccessToken.CurrentAccessToken = token;
                var d = Dictionary();
                d["access_token"] = token.TokenString;
                d["user_id"] = token.UserId;
                d["expiration_timestamp"] = new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds().ToString();
                d["permissions"] = string.Join(",", granted);
                d["granted_permissions"] = granted;
                d["declined_permissions"] = new List<string>();
                result = new StandInResult(d, null, false) { AccessToken = token };
                Debug.Log("[Facebook] logged in as " + FacebookTestUser.Name + " (" + token.UserId + ")");
            }
            if (result.Error != null) Debug.Log("[Facebook] login failed: " + result.Error);
            if (callback != null) callback(result);
        }

        static Dictionary<string, object> Dictionary()
        {
            return new Dictionary<string, object> { { "callback_id", (++callbackId).ToString() } };
        }

        static bool CheckInit(string call)
        {
            if (IsInitialized) return true;
            Debug.LogError("[Facebook] " + call + ": FB.Init() has not been called.");
            return false;
        }

        internal static void ResetStandIn()
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            callbackId = 0;
            FacebookTestUser.Reset();
        }
    }
}
