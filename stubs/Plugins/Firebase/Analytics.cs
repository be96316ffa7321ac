// Stand-in for Firebase Analytics (namespace Firebase.Analytics, the Unity SDK's older API with
// SetCurrentScreen). Nothing is sent anywhere: each call is checked against Analytics' naming rules
// and written with UnityEngine.Debug.Log ("[Firebase Analytics] ...").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Firebase.Analytics
{
    /// <summary>One event parameter: a name and a string, integer or floating-point value.</summary>
    public class Parameter : IDisposable
    {
        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }

        internal string Name { get; private set; }
        internal object Value { get; private set; }

        internal string Format()
        {
            if (Value is string) return Name + "=\"" + Value + "\"";
            if (Value is double) return Name + "=" + ((double)Value).ToString("R", CultureInfo.InvariantCulture);
            return Name + "=" + Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Empty in this stub; in the Firebase SDK, Dispose releases the native object that the
        /// parameter wraps.
        /// </summary>
        public void Dispose() { }
    }

    public static class FirebaseAnalytics
    {
        // Suggested event and parameter names (Analytics' standard names).
        public const string EventLevelUp = "level_up";
        public const string EventShare = "share";

        const int MaxEventNameLength = 40;
        const int MaxParameterNameLength = 40;
        const int MaxParameterValueLength = 100;
        const int MaxParameters = 25;
        const int MaxUserIdLength = 256;
        const int MaxScreenNameLength = 100;

        static bool collectionEnabled = true;
        static string userId;

        /// <summary>The user id set last (null when cleared).</summary>
        internal static string UserId { get { return userId; } }

        public static void LogEvent(string name)
        {
            Log(name, new Parameter[0]);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            Log(name, new[] { new Parameter(parameterName, parameterValue) });
        }

        public static void LogEvent(string name, string parameterName, int parameterValue)
        {
            Log(name, new[] { new Parameter(parameterName, parameterValue) });
        }

        public static void LogEvent(string name, string parameterName, long parameterValue)
        {
            Log(name, new[] { new Parameter(parameterName, parameterValue) });
        }

        public static void LogEvent(string name, string parameterName, double parameterValue)
        {
            Log(name, new[] { new Parameter(parameterName, parameterValue) });
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Log(name, parameters ?? new Parameter[0]);
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            if (!collectionEnabled) return;
            if (screenName != null && screenName.Length > MaxScreenNameLength)
            {
                Debug.LogWarning("[Firebase Analytics] screen name longer than " + MaxScreenNameLength + " characters, dropped: " + screenName);
                return;
            }
            Debug.Log("[Firebase Analytics] screen " + (screenName ?? "(none)") + " (class " + (screenClass ?? "(none)") + ")");
        }

        public static void SetUserId(string id)
        {
            if (id != null && id.Length > MaxUserIdLength)
            {
                Debug.LogWarning("[Firebase Analytics] user id longer than " + MaxUserIdLength + " characters, ignored");
                return;
            }
            userId = string.IsNullOrEmpty(id) ? null : id;
            Debug.Log("[Firebase Analytics] user id " + (userId ?? "(cleared)"));
        }

        static void Log(string name, Parameter[] parameters)
        {
            if (!collectionEnabled) return;
            if (!IsValidName(name, MaxEventNameLength))
            {
                Debug.LogWarning("[Firebase Analytics] invalid event name, event dropped: " + name);
                return;
            }
            var kept = new List<string>();
            foreach (var p in parameters)
            {
                if (p == null) continue;
                if (kept.Count == MaxParameters)
                {
                    Debug.LogWarning("[Firebase Analytics] more than " + MaxParameters + " parameters on " + name + ", the rest dropped");
                    break;
                }
                if (!IsValidName(p.Name, MaxParameterNameLength))
                {
                    Debug.LogWarning("[Firebase Analytics] invalid parameter name on " + name + ", parameter dropped: " + p.Name);
                    continue;
                }
                var text = p.Value as string;
                if (text != null && text.Length > MaxParameterValueLength)
                {
                    Debug.LogWarning("[Firebase Analytics] value of " + p.Name + " on " + name + " longer than " + MaxParameterValueLength + " characters, cut");
                    kept.Add(new Parameter(p.Name, text.Substring(0, MaxParameterValueLength)).Format());
                    continue;
                }
                kept.Add(p.Format());
            }
            var sb = new StringBuilder("[Firebase Analytics] event ").Append(name);
            if (kept.Count > 0) sb.Append(" {").Append(string.Join(", ", kept)).Append('}');
            if (userId != null) sb.Append(" user ").Append(userId);
            Debug.Log(sb.ToString());
        }

        /// <summary>Analytics names: 1..maxLength letters, digits and underscores, starting with a letter, not reserved prefixes.</summary>
        static bool IsValidName(string name, int maxLength)
        {
            if (string.IsNullOrEmpty(name) || name.Length > maxLength) return false;
            if (!char.IsLetter(name[0]) || name[0] > 127) return false;
            foreach (char c in name)
            {
                if (c > 127 || !(char.IsLetterOrDigit(c) || c == '_')) return false;
            }
            return !(name.StartsWith("firebase_", StringComparison.Ordinal) || name.StartsWith("google_", StringComparison.Ordinal) || name.StartsWith("ga_", StringComparison.Ordinal));
        }

        internal static void ResetStandIn()
        {
            collectionEnabled = true;
            userId = null;
        }
    }
}
