// Stand-in for UnityEngine.Networking's download and upload handlers: DownloadHandler, DownloadHandlerBuffer,
// DownloadHandlerTexture (a Texture2D decoded from the bytes, named after the URL's file),
// UploadHandler and UploadHandlerRaw, plus UnityWebRequestTexture.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] received;
        string receivedType;
        bool complete;

        public bool isDone { get { return complete; } }

        public byte[] data { get { return GetData(); } }

        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return received; }

        protected virtual string GetText()
        {
            var bytes = GetData();
            if (bytes == null) return "";
            return TextEncoding(receivedType).GetString(bytes);
        }


        /// <summary>Called once the whole answer is in (on the main thread).</summary>
        protected virtual void CompleteContent() { }

        public virtual void Dispose() { }

        internal string ContentType { get { return receivedType; } }

        /// <summary>The address the request was sent to (set when it is sent).</summary>
        internal string sourceUrl;

        // The request asks this before going to the network; true means the handler answers it itself (a cache hit).
        internal virtual bool TryAnswerLocally(UnityWebRequest request) { return false; }

        // Runs on the request's worker after the body is in, before the frame takes the answer.
        internal virtual Task AfterDownloadAsync(Uri from, byte[] body, CancellationToken token) { return Task.CompletedTask; }

        /// <summary>True when the answer came (status below 400, or from a cache).</summary>
        internal bool succeeded;

        internal void Complete(byte[] body, string contentType, bool ok)
        {
            succeeded = ok;
            received = body;
            receivedType = contentType;
            complete = true;
            CompleteContent();
        }

        static Encoding TextEncoding(string contentType)
        {
            if (!string.IsNullOrEmpty(contentType))
            {
                foreach (var part in contentType.Split(';'))
                {
                    var p = part.Trim();
                    if (!p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase)) continue;
                    try { return Encoding.GetEncoding(p.Substring(8).Trim('"', ' ')); }
                    catch (ArgumentException) { }
                }
            }
            return new UTF8Encoding(false);
        }

        internal static T GetCheckedDownloader<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null) throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.isNetworkError) throw new InvalidOperationException(www.error);
            var handler = www.downloadHandler as T;
            if (handler == null) throw new InvalidOperationException("Can't get webrequest's content using this handler");
            return handler;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }

        public static string GetContent(UnityWebRequest www)
        {
            return GetCheckedDownloader<DownloadHandlerBuffer>(www).text;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool readable;
        Texture2D made;

        public DownloadHandlerTexture() : this(true) { }

        public DownloadHandlerTexture(bool readable) { this.readable = readable; }

        public Texture2D texture
        {
            get
            {
                if (made == null && isDone && data != null) made = Build(data, FileNameOf(sourceUrl));
                return made;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return GetCheckedDownloader<DownloadHandlerTexture>(www).texture;
        }

        internal static string FileNameOf(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            int cut = url.IndexOfAny(new[] { '?', '#' });
            var path = cut >= 0 ? url.Substring(0, cut) : url;
            path = path.TrimEnd('/');
            int slash = path.LastIndexOf('/');
            return UnityWebRequest.UnEscapeURL(slash >= 0 ? path.Substring(slash + 1) : path);
        }

        // The picture decoded by Texture2D.LoadImage (PNG or JPEG); other bytes give its 8x8 error image.
        static Texture2D Build(byte[] bytes, string name)
        {
            var t = new Texture2D(2, 2);
            t.LoadImage(bytes);
            t.name = name;
            return t;
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        string type;

        public byte[] data { get { return payload; } }

        /// <summary>Sent as Content-Type unless the request sets that header itself.</summary>
        public string contentType
        {
            get { return type; }
            set { type = value; }
        }

        public float progress { get { return 0f; } }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            if (data != null && data.Length == 0) throw new ArgumentException("Cannot create a data handler without payload data");
            payload = data;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }

        public static UnityWebRequest GetTexture(Uri uri) { return GetTexture(uri.AbsoluteUri, false); }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }

        public static UnityWebRequest GetTexture(Uri uri, bool nonReadable) { return GetTexture(uri.AbsoluteUri, nonReadable); }
    }
}
