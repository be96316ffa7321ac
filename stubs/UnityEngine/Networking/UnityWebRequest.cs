// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through System.Net.Http.HttpClient.
// SendWebRequest starts the call at once; the returned operation completes at the start of the next
// frame, waiting there for the answer, so a run does the same thing every time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        // Longest wait for an answer when the request sets no timeout of its own.
        const int MaxWaitSeconds = 300;

        static HttpClient sharedClient;
        static readonly object clientLock = new object();

        static readonly HashSet<string> contentHeaderNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Content-Type", "Content-Encoding", "Content-Language", "Content-Disposition", "Content-Location",
            "Content-MD5", "Content-Range", "Expires", "Last-Modified", "Allow"
        };

        static readonly HashSet<string> forbiddenHeaderNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Content-Length", "Transfer-Encoding", "Host", "Connection", "Keep-Alive", "Upgrade", "TE", "Trailer", "Expect"
        };

        readonly List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();
        Dictionary<string, string> responseHeaders;
        string urlText;
        string verb = kHttpVerbGET;
        UnityWebRequestAsyncOperation operation;
        CancellationTokenSource cancel;
        Task<Answer> pending;
        bool disposed;
        bool aborted;

        public UnityWebRequest() { }

        public UnityWebRequest(string url) { this.url = url; }

        public UnityWebRequest(Uri uri) { this.uri = uri; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri == null ? null : uri.AbsoluteUri, method, downloadHandler, uploadHandler) { }

        // Settings --------------------------------------------------------------------------------

        public string url
        {
            get { return urlText; }
            set { CheckModifiable(); urlText = value; }
        }

        public Uri uri
        {
            get { return new Uri(urlText, UriKind.RelativeOrAbsolute); }
            set { CheckModifiable(); urlText = value == null ? null : value.OriginalString; }
        }

        public string method
        {
            get { return verb; }
            set
            {
                CheckModifiable();
                if (string.IsNullOrEmpty(value)) throw new ArgumentException("Cannot set a UnityWebRequest's method to an empty or null string");
                verb = value.ToUpperInvariant();
            }
        }

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool chunkedTransfer { get; set; } = true;
        public int redirectLimit { get; set; } = 32;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        /// <summary>Seconds before the request gives up; 0 means no limit.</summary>
        public int timeout { get; set; }


        void CheckModifiable()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its properties cannot be changed");
        }

        public void SetRequestHeader(string name, string value)
        {
            CheckModifiable();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null value");
            if (forbiddenHeaderNames.Contains(name)) throw new InvalidOperationException("Cannot override system-specified headers");
            requestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        // Results ---------------------------------------------------------------------------------

        public bool isDone { get { return operation != null && operation.isDone; } }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }

        public string GetResponseHeader(string name)
        {
            if (responseHeaders == null || name == null) return null;
            string value;
            return responseHeaders.TryGetValue(name, out value) ? value : null;
        }

        // Sending ---------------------------------------------------------------------------------

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed) throw new ObjectDisposedException("UnityWebRequest");
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            operation = new UnityWebRequestAsyncOperation(this);
            Begin();
            return operation;
        }

        [Obsolete("Use SendWebRequest.")]
        public AsyncOperation Send() { return SendWebRequest(); }

        public void Abort()
        {
            if (operation == null || isDone) return;
            aborted = true;
            if (cancel != null) cancel.Cancel();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        /// <summary>What came back (or what went wrong), gathered off the main thread.</summary>
        class Answer
        {
            public long code;
            public string statusLine;
            public byte[] body;
            public Dictionary<string, string> headers;
            public string networkError;
            public ulong sent;
        }

        static HttpClient Client
        {
            get
            {
                lock (clientLock)
                {
                    if (sharedClient == null)
                    {
                        // UseCookies is false, so no cookie from one answer is sent with a later
                        // request. Unity keeps a cookie cache between requests, which
                        // ClearCookieCache empties.
                        var handler = new SocketsHttpHandler
                        {
                            UseCookies = false,
                            AllowAutoRedirect = false,
                            AutomaticDecompression = DecompressionMethods.None,
                            ConnectTimeout = TimeSpan.FromSeconds(30)
                        };
                        sharedClient = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                    }
                    return sharedClient;
                }
            }
        }

        /// <summary>A GET of another address with the shared client, for handlers that fetch files beside their answer.</summary>
        internal static async Task<byte[]> FetchBytesAsync(Uri address, CancellationToken token)
        {
            if (address.IsFile) return File.Exists(address.LocalPath) ? await File.ReadAllBytesAsync(address.LocalPath, token).ConfigureAwait(false) : null;
            using (var message = new HttpRequestMessage(HttpMethod.Get, address))
            using (var response = await Client.SendAsync(message, token).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode) return null;
                return await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
            }
        }

        void Begin()
        {
            if (downloadHandler != null) downloadHandler.sourceUrl = urlText;
            if (downloadHandler != null && downloadHandler.TryAnswerLocally(this))
            {
                // A cached asset bundle: no exchange happens, the answer counts as a plain 200.
                pending = Task.FromResult(new Answer { code = 200, body = null, headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) });
                return;
            }
            Uri target;
            if (string.IsNullOrEmpty(urlText) || !Uri.TryCreate(urlText, UriKind.Absolute, out target)
                || (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps && target.Scheme != Uri.UriSchemeFile))
            {
                pending = Task.FromResult(new Answer { networkError = "Cannot resolve destination host" });
                return;
            }
            cancel = new CancellationTokenSource();
            // A timeout of 0 still ends the request after MaxWaitSeconds (300 s), with the error
            // Request timeout. In Unity, 0 means there is no time limit at all.
            cancel.CancelAfter(TimeSpan.FromSeconds(timeout > 0 ? timeout : MaxWaitSeconds));
            var headers = requestHeaders.ToList();
            byte[] payload = uploadHandler == null ? null : uploadHandler.data;
            string payloadType = uploadHandler == null ? null : uploadHandler.contentType;
            var handler = downloadHandler;
            string verbNow = verb;
            bool chunked = chunkedTransfer;
            int redirects = redirectLimit;
            var token = cancel.Token;
            if (target.Scheme == Uri.UriSchemeFile)
                pending = Task.Run(() => ReadFile(target, handler, token));
            else
                pending = Task.Run(() => Exchange(target, verbNow, headers, payload, payloadType, chunked, redirects, handler, token));
        }

        static async Task<Answer> ReadFile(Uri target, DownloadHandler handler, CancellationToken token)
        {
            var path = target.LocalPath;
            if (!File.Exists(path)) return new Answer { networkError = "Cannot connect to destination host" };
            var bytes = await File.ReadAllBytesAsync(path, token).ConfigureAwait(false);
            if (handler != null) await handler.AfterDownloadAsync(target, bytes, token).ConfigureAwait(false);
            return new Answer { code = 200, body = bytes, headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
        }

        static async Task<Answer> Exchange(Uri target, string verb, List<KeyValuePair<string, string>> headers, byte[] payload,
            string payloadType, bool chunked, int redirectLimit, DownloadHandler handler, CancellationToken token)
        {
            try
            {
                for (int hop = 0; ; hop++)
                {
                    using (var message = BuildMessage(target, verb, headers, payload, payloadType, chunked))
                    using (var response = await Client.SendAsync(message, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false))
                    {
                        int code = (int)response.StatusCode;
                        if (code >= 300 && code < 400 && code != 304 && response.Headers.Location != null && redirectLimit > 0)
                        {
                            if (hop >= redirectLimit) return new Answer { networkError = "Redirect limit exceeded" };
                            target = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new Uri(target, response.Headers.Location);
                            if (code == 303 || ((code == 301 || code == 302) && verb == kHttpVerbPOST)) { verb = kHttpVerbGET; payload = null; }
                            continue;
                        }
                        var answer = new Answer
                        {
                            code = code,
                            statusLine = "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase,
                            headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                            sent = payload == null ? 0UL : (ulong)payload.Length
                        };
                        foreach (var h in response.Headers.Concat(response.Content.Headers))
                            answer.headers[h.Key] = string.Join(", ", h.Value);
                        answer.body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                        if (handler != null && code < 400) await handler.AfterDownloadAsync(target, answer.body, token).ConfigureAwait(false);
                        return answer;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return new Answer { networkError = "Request timeout" };
            }
            catch (HttpRequestException e)
            {
                return new Answer { networkError = Describe(e) };
            }
            catch (Exception e)
            {
                return new Answer { networkError = e.Message };
            }
        }

        static HttpRequestMessage BuildMessage(Uri target, string verb, List<KeyValuePair<string, string>> headers, byte[] payload,
            string payloadType, bool chunked)
        {
            var message = new HttpRequestMessage(new HttpMethod(verb), target);
            if (payload != null && verb != kHttpVerbGET && verb != kHttpVerbHEAD)
            {
                var content = new ByteArrayContent(payload);
                if (!string.IsNullOrEmpty(payloadType)) content.Headers.TryAddWithoutValidation("Content-Type", payloadType);
                message.Content = content;
                if (chunked) message.Headers.TransferEncodingChunked = true;
            }
            foreach (var h in headers)
            {
                if (contentHeaderNames.Contains(h.Key))
                {
                    if (message.Content == null) continue;
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else
                {
                    message.Headers.Remove(h.Key);
                    message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return message;
        }

        static string Describe(HttpRequestException e)
        {
            var socket = e.InnerException as SocketException;
            if (socket != null)
            {
                if (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.NoData
                    || socket.SocketErrorCode == SocketError.TryAgain)
                    return "Cannot resolve destination host";
                return "Cannot connect to destination host";
            }
            return e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host"
                : e.HttpRequestError == HttpRequestError.ConnectionError ? "Cannot connect to destination host"
                : "Generic/unknown HTTP error";
        }

        // Called by the operation at the start of a frame: waits for the answer and takes it in.
        internal void Finish()
        {
            Answer answer;
            try
            {
                // This blocks the frame until the exchange ends, so one slow request can stall a
                // frame for up to its timeout. In Unity the request never blocks, and isDone may
                // stay false across many frames.
                pending.Wait();
                answer = pending.Result;
            }
            catch (AggregateException e)
            {
                answer = new Answer { networkError = (e.InnerException ?? e).Message };
            }
            if (aborted)
            {
                isNetworkError = true;
                error = "Request aborted";
                responseCode = 0;
                return;
            }
            if (answer.networkError != null)
            {
                isNetworkError = true;
                error = answer.networkError;
                responseCode = 0;
                responseHeaders = null;
                if (downloadHandler != null) downloadHandler.Complete(null, null, false);
                return;
            }
            responseCode = answer.code;
            responseHeaders = answer.headers;
            uploadedBytes = answer.sent;
            downloadedBytes = answer.body == null ? 0UL : (ulong)answer.body.Length;
            error = answer.code >= 400 ? answer.statusLine : null;
            if (downloadHandler != null) downloadHandler.Complete(answer.body, GetResponseHeader("Content-Type"), answer.code < 400);
        }

        // Factories -------------------------------------------------------------------------------

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Get(Uri uri) { return Get(uri.AbsoluteUri); }

        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }

        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }

        public static UnityWebRequest Head(Uri uri) { return Head(uri.AbsoluteUri); }

        /// <summary>As Unity 2018: the string is form-encoded and sent as application/x-www-form-urlencoded.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
            {
                byte[] encoded = Encoding.UTF8.GetBytes(FormEncode(postData));
                request.uploadHandler = new UploadHandlerRaw(encoded) { contentType = "application/x-www-form-urlencoded" };
            }
            return request;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                byte[] body = formData.data;
                if (body.Length > 0) request.uploadHandler = new UploadHandlerRaw(body);
                foreach (var h in formData.headers) request.SetRequestHeader(h.Key, h.Value);
            }
            return request;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            if (formFields != null) foreach (var f in formFields) form.AddField(f.Key, f.Value);
            return Post(uri, form);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, 0u), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return GetAssetBundle(uri, new Hash128(0u, 0u, 0u, version), crc);
        }

        // Escaping --------------------------------------------------------------------------------

        static bool Unreserved(char c)
        {
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~';
        }

        static string Encode(string s, Encoding encoding, bool spaceAsPlus)
        {
            if (s == null) return null;
            var sb = new StringBuilder(s.Length * 2);
            foreach (byte b in encoding.GetBytes(s))
            {
                char c = (char)b;
                if (b < 0x80 && Unreserved(c)) sb.Append(c);
                else if (c == ' ' && spaceAsPlus) sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        // Form encoding for Post(string): spaces as %20 so any URL decoder gives the text back.
        internal static string FormEncode(string s) { return Encode(s, Encoding.UTF8, false); }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (e == null) e = Encoding.UTF8;
            return Encode(s, e, true);
        }

        public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (e == null) e = Encoding.UTF8;
            var bytes = new List<byte>(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int hi, lo;
                if (c == '+') bytes.Add((byte)' ');
                else if (c == '%' && i + 2 < s.Length && (hi = Hex(s[i + 1])) >= 0 && (lo = Hex(s[i + 2])) >= 0)
                {
                    bytes.Add((byte)(hi * 16 + lo));
                    i += 2;
                }
                else if (char.IsHighSurrogate(c) && i + 1 < s.Length)
                {
                    bytes.AddRange(e.GetBytes(s.Substring(i, 2)));
                    i++;
                }
                else bytes.AddRange(e.GetBytes(c.ToString()));
            }
            return e.GetString(bytes.ToArray());
        }

        static int Hex(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            PlayerLoop.AddOperation(this);
        }

        internal override bool TryComplete()
        {
            webRequest.Finish();
            return true;
        }
    }
}
