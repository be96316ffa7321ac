// Stand-in for Firebase Dynamic Links (namespace Firebase.DynamicLinks): the link builder used for invite
// and binding links. LongDynamicLink is built from its inputs in the documented manual form
// <domainUriPrefix>/?link=<deep link>&apn=..&ibi=..&st=..; GetShortLinkAsync answers, already complete,
// <domainUriPrefix>/<suffix> with a suffix computed from the long link (17 characters, or 4 for
// DynamicLinkPathLength.Short), so the same inputs give the same short link. No network.
// The host or a test can deliver an opened link with DynamicLinks.ReceiveStandInLink(uri).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.DynamicLinks
{
    public sealed class AndroidParameters
    {
        public AndroidParameters(string packageName) { PackageName = packageName; }

        public string PackageName { get; set; }
        public Uri FallbackUrl { get; set; }
        public int MinimumVersion { get; set; }
    }

    public sealed class IOSParameters
    {
        public IOSParameters(string bundleId) { BundleId = bundleId; }

        public string BundleId { get; set; }
        public string AppStoreId { get; set; }
        public Uri FallbackUrl { get; set; }
        public string MinimumVersion { get; set; }
    }

    public sealed class SocialMetaTagParameters
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public Uri ImageUrl { get; set; }
    }

    public sealed class GoogleAnalyticsParameters
    {
        public string Source { get; set; }
        public string Medium { get; set; }
        public string Campaign { get; set; }
        public string Term { get; set; }
        public string Content { get; set; }
    }

    public sealed class DynamicLinkComponents
    {
        public DynamicLinkComponents(Uri link, string domainUriPrefix)
        {
            Link = link;
            DomainUriPrefix = domainUriPrefix;
        }

        public Uri Link { get; set; }
        public string DomainUriPrefix { get; set; }
        public AndroidParameters AndroidParameters { get; set; }
        public IOSParameters IOSParameters { get; set; }
        public SocialMetaTagParameters SocialMetaTagParameters { get; set; }
        public GoogleAnalyticsParameters GoogleAnalyticsParameters { get; set; }

        /// <summary>The long link: the prefix with the deep link and every parameter set, as query arguments.</summary>
        public Uri LongDynamicLink
        {
            get
            {
                if (Link == null) throw new InvalidOperationException("DynamicLinkComponents.Link is not set.");
                if (string.IsNullOrEmpty(DomainUriPrefix)) throw new InvalidOperationException("DynamicLinkComponents.DomainUriPrefix is not set.");
                var args = new List<KeyValuePair<string, string>>();
                Add(args, "link", Link.OriginalString);
                if (AndroidParameters != null)
                {
                    Add(args, "apn", AndroidParameters.PackageName);
                    if (AndroidParameters.FallbackUrl != null) Add(args, "afl", AndroidParameters.FallbackUrl.OriginalString);
                    if (AndroidParameters.MinimumVersion > 0) Add(args, "amv", AndroidParameters.MinimumVersion.ToString());
                }
                if (IOSParameters != null)
                {
                    Add(args, "ibi", IOSParameters.BundleId);
                    Add(args, "isi", IOSParameters.AppStoreId);
                    if (IOSParameters.FallbackUrl != null) Add(args, "ifl", IOSParameters.FallbackUrl.OriginalString);
                    Add(args, "imv", IOSParameters.MinimumVersion);
                }
                if (SocialMetaTagParameters != null)
                {
                    Add(args, "st", SocialMetaTagParameters.Title);
                    Add(args, "sd", SocialMetaTagParameters.Description);
                    if (SocialMetaTagParameters.ImageUrl != null) Add(args, "si", SocialMetaTagParameters.ImageUrl.OriginalString);
                }
                if (GoogleAnalyticsParameters != null)
                {
                    Add(args, "utm_source", GoogleAnalyticsParameters.Source);
                    Add(args, "utm_medium", GoogleAnalyticsParameters.Medium);
                    Add(args, "utm_campaign", GoogleAnalyticsParameters.Campaign);
                    Add(args, "utm_term", GoogleAnalyticsParameters.Term);
                    Add(args, "utm_content", GoogleAnalyticsParameters.Content);
                }
                var sb = new StringBuilder(DomainUriPrefix.TrimEnd('/')).Append("/?");
                for (int i = 0; i < args.Count; i++)
                {
                    if (i > 0) sb.Append('&');
                    sb.Append(args[i].Key).Append('=').Append(Uri.EscapeDataString(args[i].Value));
                }
                return new Uri(sb.ToString());
            }
        }

        static void Add(List<KeyValuePair<string, string>> args, string key, string value)
        {
            if (!string.IsNullOrEmpty(value)) args.Add(new KeyValuePair<string, string>(key, value));
        }
    }

    public enum DynamicLinkPathLength { Default = 0, Unguessable, Short }

    public sealed class DynamicLinkOptions
    {
        public DynamicLinkPathLength PathLength { get; set; }
    }

    public sealed class ShortDynamicLink
    {
        internal ShortDynamicLink(Uri url, Uri previewUrl, IEnumerable<string> warnings)
        {
            Url = url;
            PreviewUrl = previewUrl;
            Warnings = warnings;
        }

        public Uri Url { get; private set; }
        public Uri PreviewUrl { get; private set; }
        public IEnumerable<string> Warnings { get; private set; }
    }

    public enum LinkMatchStrength { NoMatch = 0, WeakMatch, StrongMatch, PerfectMatch }

    public sealed class ReceivedDynamicLink
    {
        internal ReceivedDynamicLink(Uri url, LinkMatchStrength matchStrength) { Url = url; MatchStrength = matchStrength; }

        public Uri Url { get; private set; }
        public LinkMatchStrength MatchStrength { get; private set; }
    }

    public sealed class ReceivedDynamicLinkEventArgs : EventArgs
    {
        internal ReceivedDynamicLinkEventArgs(ReceivedDynamicLink link) { ReceivedDynamicLink = link; }

        public ReceivedDynamicLink ReceivedDynamicLink { get; private set; }
    }

    public static class DynamicLinks
    {
        const string SuffixChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>Raised when the app is opened from a dynamic link (here: when ReceiveStandInLink is called).</summary>
        public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived;

        public static Task<ShortDynamicLink> GetShortLinkAsync(DynamicLinkComponents components)
        {
            return GetShortLinkAsync(components, new DynamicLinkOptions());
        }

        public static Task<ShortDynamicLink> GetShortLinkAsync(DynamicLinkComponents components, DynamicLinkOptions options)
        {
            if (components == null) return Task.FromException<ShortDynamicLink>(new ArgumentNullException("components"));
            try
            {
                return Task.FromResult(Shorten(components.LongDynamicLink, components.DomainUriPrefix, options));
            }
            catch (Exception e)
            {
                return Task.FromException<ShortDynamicLink>(new FirebaseException(1, e.Message, e));
            }
        }

        public static Task<ShortDynamicLink> GetShortLinkAsync(Uri longDynamicLink)
        {
            return GetShortLinkAsync(longDynamicLink, new DynamicLinkOptions());
        }

        public static Task<ShortDynamicLink> GetShortLinkAsync(Uri longDynamicLink, DynamicLinkOptions options)
        {
            if (longDynamicLink == null) return Task.FromException<ShortDynamicLink>(new ArgumentNullException("longDynamicLink"));
            string prefix = longDynamicLink.GetLeftPart(UriPartial.Path).TrimEnd('/');
            return Task.FromResult(Shorten(longDynamicLink, prefix, options));
        }

        /// <summary>For the host or a test: the app was opened from this link.</summary>
        public static void ReceiveStandInLink(Uri url)
        {
            Debug.Log("[Firebase DynamicLinks] received " + url);
            var handler = DynamicLinkReceived;
            // Every delivered link reports PerfectMatch and a null sender, whereas the real SDK
            // reports the match strength its matching actually found.
            if (handler != null) handler(null, new ReceivedDynamicLinkEventArgs(new ReceivedDynamicLink(url, LinkMatchStrength.PerfectMatch)));
        }

        internal static void ResetStandIn()
        {
            DynamicLinkReceived = null;
        }

        static ShortDynamicLink Shorten(Uri longLink, string prefix, DynamicLinkOptions options)
        {
            int length = options != null && options.PathLength == DynamicLinkPathLength.Short ? 4 : 17;
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(longLink.OriginalString));
            var sb = new StringBuilder(prefix.TrimEnd('/')).Append('/');
            for (int i = 0; i < length; i++) sb.Append(SuffixChars[hash[i] % SuffixChars.Length]);
            var url = new Uri(sb.ToString());
            var preview = new Uri(url.OriginalString + "?d=1");
            Debug.Log("[Firebase DynamicLinks] " + longLink + " -> " + url);
            // Warnings is always an empty array in this stub, while the real service can return
            // warnings about the link it shortened.
            return new ShortDynamicLink(url, preview, new string[0]);
        }
    }
}
