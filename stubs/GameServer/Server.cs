// The game server stand-in: an HttpListener on http://127.0.0.1:<port>/ that answers the client's routes
// (Routes.cs) from the players it keeps in memory, and serves the asset files (AssetFiles.cs) for the
// download step. It is not the real server rebuilt: every answer is computed from the request and the state.
//
// Requests: GET with a query string, or POST whose body is JSON as UnityWebRequest.Post(url, string) sends
// it (form-encoded, content-type application/jsonurl); plain JSON and form fields are read too. Repeated
// slashes in a path count as one. Every answer carries "server-time" (a JavaScript ISO date) and "game-token"
// (the caller's session; a login binds the session to the player). Answers are {"tags":[{"tag":..,"body":..}]},
// and on a refused request also "error": {"error":{"index":<code>,"handle":<handle>},"param":[...]}. A path
// that is neither a route nor an asset file answers 404.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Server : IDisposable
    {
        readonly Tables data;
        readonly AssetFiles assets;
        readonly string stateFile;
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, Action<Call>> routes = new Dictionary<string, Action<Call>>();
        readonly List<string> requests = new List<string>();
        HttpListener listener;
        Task loop;

        /// <param name="dataFolder">the data tables (the client's data.assets folder)</param>
        /// <param name="assetFolder">the root the asset URLs are served from</param>
        /// <param name="stateFile">optional: players are loaded from and saved to this file, so they outlive the process</param>
        public Server(string dataFolder, string assetFolder, string stateFile = null)
        {
            data = new Tables(dataFolder);
            assets = new AssetFiles(assetFolder);
            this.stateFile = stateFile;
            if (stateFile != null && File.Exists(stateFile))
            {
                var state = ParseJson(File.ReadAllText(stateFile));
                if (state is JObject) clockOffset = TimeSpan.FromSeconds((double)state["clockOffset"]);
                foreach (var p in (state is JObject ? state["players"] : state).ToObject<List<Player>>() ?? new List<Player>())
                    players[p.Id] = p;
            }
            RegisterRoutes();
        }

        /// <summary>Lock this while reading or changing players from outside (the server answers on pool threads).</summary>
        public object SyncRoot { get; } = new object();

        public string BaseUrl { get; private set; }

        public Tables Data { get { return data; } }

        /// <summary>The server's clock (UTC). The host may tie it to the game's simulated time.</summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

        TimeSpan clockOffset;

        /// <summary>Added to the clock: a pause and tests move the server's time forward with it. It is kept with the players.</summary>
        public TimeSpan ClockOffset
        {
            get { return clockOffset; }
            set { lock (SyncRoot) { clockOffset = value; Save(); } }
        }

        public DateTime Now
        {
            get
            {
                var t = Clock().ToUniversalTime() + ClockOffset;
                return new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
            }
        }

        public IReadOnlyList<Player> Players
        {
            get { lock (SyncRoot) return players.Values.ToList(); }
        }

        /// <summary>"GET login/timeSync", "POST login/login", ... in the order they came.</summary>
        public IReadOnlyList<string> Requests
        {
            get { lock (SyncRoot) return requests.ToList(); }
        }

        public Player FindPlayer(string idOrAccount)
        {
            lock (SyncRoot) return players.Values.FirstOrDefault(p => p.Id == idOrAccount || p.Account == idOrAccount);
        }

        /// <summary>Forgets every session: each client's next game request is answered AUTO_LOGIN.</summary>
        public void EndSessions()
        {
            lock (SyncRoot) sessions.Clear();
        }

        public string Start(int port = 0)
        {
            lock (SyncRoot)
            {
                if (listener != null) return BaseUrl;
                for (int attempt = 0; ; attempt++)
                {
                    int p = port != 0 ? port : FreePort();
                    var l = new HttpListener();
                    l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                    try { l.Start(); }
                    catch (HttpListenerException) when (port == 0 && attempt < 20) { l.Close(); continue; }
                    listener = l;
                    BaseUrl = "http://127.0.0.1:" + p + "/";
                    loop = Task.Run(() => Loop(l));
                    return BaseUrl;
                }
            }
        }

        public void Stop()
        {
            HttpListener l;
            lock (SyncRoot) { l = listener; listener = null; }
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch (ObjectDisposedException) { }
            try { loop.Wait(2000); } catch (AggregateException) { }
        }

        public void Dispose() { Stop(); }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext context;
                try { context = await l.GetContextAsync().ConfigureAwait(false); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { break; }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                string raw = request.RawUrl ?? "/";
                int q = raw.IndexOf('?');
                string path = string.Join("/", (q < 0 ? raw : raw.Substring(0, q)).Split('/').Where(s => s.Length > 0));
                byte[] body;
                using (var ms = new MemoryStream()) { request.InputStream.CopyTo(ms); body = ms.ToArray(); }

                lock (SyncRoot)
                {
                    requests.Add(request.HttpMethod + " " + path);
                    var session = SessionFor(request.Headers["game-token"]);
                    response.AddHeader("server-time", Tags.Js(Now));
                    response.AddHeader("game-token", session.Token);
                    response.AddHeader("announce-date", AnnounceDate());

                    Action<Call> route;
                    if (FindRoute(path, out route))
                    {
                        var call = new Call(request.HttpMethod, path, ParseBody(body), ParseQuery(q < 0 ? "" : raw.Substring(q + 1)), request.Headers, session) { Raw = body };
                        Run(route, call);
                        Deliver(call);
                        Write(response, 200, call.Answer.File != null ? (call.Answer.File[0] == 0x89 ? "image/png" : "image/jpeg") : "application/json; charset=utf-8", call.Answer.File ?? Encoding.UTF8.GetBytes(call.Answer.ToJson().ToString(Formatting.None)), false);
                        if (call.Changed) Save();
                        return;
                    }
                    byte[] file = request.HttpMethod == "GET" || request.HttpMethod == "HEAD" ? assets.Find(path) : null;
                    if (file != null) Write(response, 200, "application/octet-stream", file, request.HttpMethod == "HEAD");
                    else Write(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path), request.HttpMethod == "HEAD");
                }
            }
            catch (Exception e)
            {
                try { Write(response, 500, "text/plain", Encoding.UTF8.GetBytes(e.ToString()), false); } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        bool FindRoute(string path, out Action<Call> route)
        {
            if (routes.TryGetValue(path, out route)) return true;
            // A route registered as "a/b/" takes the rest of the path as its argument.
            foreach (var r in routes)
                if (r.Key.EndsWith("/") && path.StartsWith(r.Key, StringComparison.Ordinal) && path.Length > r.Key.Length)
                {
                    route = r.Value;
                    return true;
                }
            return false;
        }

        void Run(Action<Call> route, Call call)
        {
            try { route(call); }
            catch (GameError e)
            {
                call.Answer.Error = new JObject
                {
                    ["error"] = new JObject { ["index"] = e.Code, ["handle"] = data.ErrorHandle(e.Code, e.DefaultHandle) },
                    ["param"] = new JArray(e.Param),
                };
            }
        }

        static void Write(HttpListenerResponse response, int status, string contentType, byte[] bytes, bool headOnly)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            if (!headOnly) response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        Session SessionFor(string token)
        {
            Session session;
            if (!string.IsNullOrEmpty(token) && sessions.TryGetValue(token, out session)) return session;
            session = new Session { Token = StartingStore.RandomHex(16) };
            sessions[session.Token] = session;
            return session;
        }

        void Save()
        {
            if (stateFile == null) return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(stateFile));
            Directory.CreateDirectory(dir);
            string tmp = stateFile + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(new { clockOffset = clockOffset.TotalSeconds, players = players.Values.ToList() }, Formatting.Indented));
            File.Move(tmp, stateFile, true);
        }

        // Request reading -----------------------------------------------------------------------------

        static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        static JObject ParseBody(byte[] bytes)
        {
            string text = Encoding.UTF8.GetString(bytes).Trim();
            if (text.Length == 0) return new JObject();
            var json = TryJson(text) ?? TryJson(Unescape(text));
            if (json != null) return json;
            var form = new JObject();
            foreach (var pair in ParseQuery(text)) form[pair.Key] = pair.Value;
            return form;
        }

        static JObject TryJson(string text)
        {
            if (!text.StartsWith("{")) return null;
            try { return ParseJson(text) as JObject; }
            catch (JsonException) { return null; }
        }

        /// <summary>JSON as written: date strings stay strings.</summary>
        internal static JToken ParseJson(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.Load(reader);
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var part in query.Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                result[Unescape(eq < 0 ? part : part.Substring(0, eq))] = eq < 0 ? "" : Unescape(part.Substring(eq + 1));
            }
            return result;
        }
    }

    /// <summary>A client's session: the token the answers carry, and the player a login bound to it.</summary>
    sealed class Session
    {
        public string Token;
        public string PlayerId;
        public string CheckedPhone;   // the number login/checkPhoneNumber last answered, for the player the next login enters
    }

    /// <summary>One request and its answer.</summary>
    public sealed class Call
    {
        internal Call(string method, string path, JObject body, Dictionary<string, string> query, NameValueCollection headers, Session session)
        {
            Method = method;
            Path = path;
            Body = body;
            Query = query;
            Headers = headers;
            Session = session;
        }

        public string Method { get; private set; }
        public string Path { get; private set; }
        public JObject Body { get; private set; }
        public Dictionary<string, string> Query { get; private set; }
        public NameValueCollection Headers { get; private set; }
        internal Session Session { get; private set; }
        public Answer Answer { get; } = new Answer();
        public bool Changed;          // the state changed: save it
        public byte[] Raw;            // the body as sent (a multipart upload)

        /// <summary>A parameter from the body or the query string, as text ("" when absent).</summary>
        public string Arg(string name)
        {
            var token = Body[name];
            if (token != null && token.Type != JTokenType.Null)
                return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            string value;
            return Query.TryGetValue(name, out value) ? value : "";
        }
    }

    public sealed class Answer
    {
        public JArray TagList { get; } = new JArray();
        public JObject Error;
        public byte[] File;           // a picture answered instead of the tags
        public JArray Data;           // a list answered beside the tags (the Facebook friends, as the Graph API lists them)

        public void Tag(int tag, JToken body)
        {
            TagList.Add(new JObject { ["tag"] = tag, ["body"] = body });
        }

        public JObject ToJson()
        {
            var o = new JObject { ["tags"] = TagList };
            if (Error != null) o["error"] = Error;
            if (Data != null) o["data"] = Data;
            return o;
        }
    }

    /// <summary>A refused request: the error code the client looks up (ErrorHandle, language.json errorData) and its parameters.</summary>
    public sealed class GameError : Exception
    {
        public GameError(int code, params string[] param) : base("error " + code)
        {
            Code = code;
            Param = param ?? new string[0];
        }

        public int Code { get; private set; }
        public string[] Param { get; private set; }

        /// <summary>The handle sent when language.json has no row for the code.</summary>
        public string DefaultHandle
        {
            get { return Code == ErrorCodes.SessionEnded ? "AUTO_LOGIN" : Code == ErrorCodes.NoSuchPlayer ? "REGISTER" : "CLOSE"; }
        }
    }

    public static class ErrorCodes
    {
        public const int SessionEnded = 90008;   // no login behind the game-token: silent re-login (AUTO_LOGIN)
        public const int WrongPassword = 90010;  // account and password do not match
        public const int BadAccount = 90011;     // not an account (digits in groups of three)
        public const int BadPassword = 90012;    // not a password (6 to 16 letters and digits)
        public const int NoSuchPlayer = 90013;   // the saved account is gone: register again (REGISTER)
        public const int BadPhone = 90014;       // not a phone number for that region
        public const int Facebook = 90021;
        public const int NotEnough = 90110;      // param: the resource id
        public const int BagMax = 90121;
        public const int NeedLevel = 90300;
    }
}
