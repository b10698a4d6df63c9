// Stand-in for the Unity engine: WWW and WWWForm over real HTTP (HttpClient). Every request goes to
// EngineHost.ServerUrl (its scheme, host and port replace the request's; path and query are kept); without a
// server URL every request fails at once, as on a device with no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public Dictionary<string, string> headers =>
            new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&",
            fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>
        /// Redirects are not followed, and a request gives up after 30 seconds of real time;
        /// Unity's WWW follows redirects.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false })
        { Timeout = TimeSpan.FromSeconds(30) };
        static int pending;
        internal static int Pending => Volatile.Read(ref pending);
        /// <summary>Game time a reply takes at least, as over a network: the loopback server answers at once, which
        /// would land inside the game's own short animations (a message box closes in 0.2 s).</summary>
        public const float Latency = 0.25f;

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        float sentAt = float.NegativeInfinity;
        /// <summary>
        /// Unlike Unity, where isDone follows the download alone, a reply also waits until Latency
        /// seconds of game time have passed since sending. A request refused before sending keeps
        /// sentAt at negative infinity, so it counts as arrived at once.
        /// </summary>
        bool Arrived => done && Time.time - sentAt >= Latency;
        byte[] body = new byte[0];
        string err;
        Texture2D tex;

        public bool isDone => Arrived;
        public string error => Arrived ? err : null;
        public byte[] bytes => Arrived ? body : new byte[0];
        public string text
        {
            get
            {
                if (!Arrived) return "";
                string s = Encoding.UTF8.GetString(body);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public Texture2D textureNonReadable { get { if (tex == null && Arrived) { tex = new Texture2D(2, 2, TextureFormat.RGBA32, true); tex.LoadImage(body); } return tex; } }
        public override bool keepWaiting => !Arrived;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            string target = Redirect(url, out string failure);
            if (target == null) { Finish(null, failure); return; }
            var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
            if (postData != null)
            {
                req.Content = new ByteArrayContent(postData);
                string type = headers != null && headers.TryGetValue("Content-Type", out string ct) ? ct : "application/x-www-form-urlencoded";
                req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            if (headers != null)
                foreach (var h in headers.Where(h => h.Key != "Content-Type")) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
            sentAt = Time.time;
            Interlocked.Increment(ref pending);
            Task.Run(() => Send(req));
        }

        /// <summary>The request URL with EngineHost.ServerUrl's scheme, host and port; null (with the reason) if it cannot go.</summary>
        internal static string Redirect(string url, out string failure)
        {
            failure = null;
            string server = EngineHost.ServerUrl;
            if (string.IsNullOrEmpty(server)) { failure = "Cannot resolve destination host"; return null; }
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || (u.Scheme != "http" && u.Scheme != "https"))
            { failure = "Malformed URL: " + url; return null; }
            if (!Uri.TryCreate(server, UriKind.Absolute, out Uri s)) { failure = "Cannot resolve destination host"; return null; }
            return new UriBuilder(u) { Scheme = s.Scheme, Host = s.Host, Port = s.Port }.Uri.AbsoluteUri;
        }

        async Task Send(HttpRequestMessage req)
        {
            try
            {
                using HttpResponseMessage resp = await client.SendAsync(req, cancel.Token).ConfigureAwait(false);
                byte[] data = await resp.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                int code = (int)resp.StatusCode;
                Finish(data, code >= 200 && code < 300 ? null : code + " " + resp.ReasonPhrase);
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested) { Finish(null, "Request aborted"); }
            catch (TaskCanceledException) { Finish(null, "Request timeout"); }
            catch (HttpRequestException) { Finish(null, "Cannot connect to destination host"); }
            catch (Exception e) { Finish(null, e.Message); }
            finally { Interlocked.Decrement(ref pending); req.Dispose(); }
        }

        void Finish(byte[] data, string error)
        {
            body = data ?? new byte[0];
            err = error;
            done = true;
        }

        public void Dispose() { if (!done) cancel.Cancel(); }
    }
}
