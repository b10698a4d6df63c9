// Stand-in for the game's online services: the sign-in / cloud-save service (…/api/Accounts), the
// support web server (logerror.php, logmail.php, uploadsave.php, downloadsave.php) and the feed
// server (…feed.txt and promotion images, served from a local folder). A plain HTTP server on
// 127.0.0.1 only; it routes by path alone because the game's WWW stand-in swaps scheme, host and
// port of every URL for BaseUrl. It ships no feed files and never serves an unlock code (code.txt,
// nor a feed's code and codeMessage options).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIn
{
    public sealed class StandInServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string feedFolder;
        private readonly object gate = new object();
        private readonly List<IReadOnlyDictionary<string, string>> errorLogs = new List<IReadOnlyDictionary<string, string>>();
        private readonly List<IReadOnlyDictionary<string, string>> mailLogs = new List<IReadOnlyDictionary<string, string>>();
        private readonly Dictionary<string, string> uploadedSaves = new Dictionary<string, string>();
        private readonly List<string> requests = new List<string>();
        private Thread acceptThread;

        /// <summary>Port 0 picks a free port. feedFolder may be null (then every file GET is 404).</summary>
        public StandInServer(int port, string feedFolder)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            this.feedFolder = string.IsNullOrEmpty(feedFolder) ? null : Path.GetFullPath(feedFolder);
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public int Port { get; }

        /// <summary>"http://127.0.0.1:PORT", without a trailing slash.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public AccountStore AccountStore { get; } = new AccountStore();

        /// <summary>Copies of the accounts (Accounts.Count is the number of accounts).</summary>
        public IReadOnlyList<AccountInfo> Accounts => AccountStore.Snapshot();

        /// <summary>Posted fields of every logerror.php request.</summary>
        public IReadOnlyList<IReadOnlyDictionary<string, string>> ErrorLogs { get { lock (gate) { return errorLogs.ToList(); } } }

        /// <summary>Posted fields of every logmail.php request.</summary>
        public IReadOnlyList<IReadOnlyDictionary<string, string>> MailLogs { get { lock (gate) { return mailLogs.ToList(); } } }

        /// <summary>Saves posted to uploadsave.php, by code.</summary>
        public IReadOnlyDictionary<string, string> UploadedSaves { get { lock (gate) { return new Dictionary<string, string>(uploadedSaves); } } }

        /// <summary>"METHOD /path -> status" of every request answered, in order.</summary>
        public IReadOnlyList<string> Requests { get { lock (gate) { return requests.ToList(); } } }

        /// <summary>Where to write a line for each request answered and each mail not sent (null: nowhere).</summary>
        public Action<string> Log
        {
            get => AccountStore.Log;
            set => AccountStore.Log = value;
        }

        public void Start()
        {
            listener.Start();
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "StandInServer" };
            acceptThread.Start();
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
            acceptThread?.Join(2000);
        }

        private void AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            int status;
            try { status = Route(request, path, context.Response); }
            catch (Exception e)
            {
                // A reply that cannot be written (the server stopping, the client gone) is dropped.
                try { status = Send(context.Response, 500, "error: " + e.Message); }
                catch (Exception) { status = 500; }
            }
            string line = request.HttpMethod + " " + path + " -> " + status;
            lock (gate) requests.Add(line);
            Log?.Invoke(line);
        }

        private int Route(HttpListenerRequest request, string path, HttpListenerResponse response)
        {
            string lower = path.TrimEnd('/').ToLowerInvariant();
            bool post = request.HttpMethod == "POST";
            if (lower.EndsWith("/api/accounts"))
            {
                if (!post) return Send(response, 405, "POST only");
                string reply = AccountStore.Handle(ReadForm(request));
                return reply == null ? Send(response, 400, "unknown ReqType") : Send(response, 200, reply);
            }
            if (lower.EndsWith("logerror.php") || lower.EndsWith("logmail.php"))
            {
                if (!post) return Send(response, 405, "POST only");
                Dictionary<string, string> form = ReadForm(request);
                lock (gate) (lower.EndsWith("logerror.php") ? errorLogs : mailLogs).Add(form);
                return Send(response, 200, "OK");
            }
            if (lower.EndsWith("uploadsave.php"))
            {
                // MenuCredits posts Save, Key, Code, Game, Info and shows "Success!" for "success".
                if (!post) return Send(response, 405, "POST only");
                Dictionary<string, string> form = ReadForm(request);
                string code = Get(form, "Code").Trim().ToLowerInvariant(), save = Get(form, "Save");
                if (code.Length == 0 || save.Length == 0) return Send(response, 200, "error");
                lock (gate) uploadedSaves[code] = save;
                return Send(response, 200, "success");
            }
            if (lower.EndsWith("downloadsave.php"))
            {
                // MenuCredits takes any reply other than "error" of 100+ characters as the save.
                if (!post) return Send(response, 405, "POST only");
                string code = Get(ReadForm(request), "Code").Trim().ToLowerInvariant();
                string save;
                lock (gate) uploadedSaves.TryGetValue(code, out save);
                return Send(response, 200, string.IsNullOrEmpty(save) ? "error" : save);
            }
            if (lower.EndsWith("code.txt"))
            {
                return Send(response, 404, "not found");
            }
            if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD")
            {
                return SendFile(response, Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1)));
            }
            return Send(response, 404, "not found");
        }

        /// <summary>Serves a file of the feed folder by name (feed text, save.txt, promotion images).</summary>
        private int SendFile(HttpListenerResponse response, string name)
        {
            if (feedFolder == null || name.Length == 0 || name != Path.GetFileName(name) || name == "." || name == "..")
                return Send(response, 404, "not found");
            string file = Path.Combine(feedFolder, name);
            if (!File.Exists(file)) return Send(response, 404, "not found");
            byte[] bytes = File.ReadAllBytes(file);
            if (name.ToLowerInvariant().EndsWith("feed.txt"))
                bytes = Encoding.UTF8.GetBytes(WithoutCode(Encoding.UTF8.GetString(bytes)));
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".png": response.ContentType = "image/png"; break;
                case ".jpg": case ".jpeg": response.ContentType = "image/jpeg"; break;
                case ".txt": response.ContentType = "text/plain; charset=utf-8"; break;
                default: response.ContentType = "application/octet-stream"; break;
            }
            return Write(response, 200, bytes);
        }

        /// <summary>The feed with its options sections' code and codeMessage entries left out (their line breaks stay), read
        /// as the game reads it: a section starts at a line (after the first) beginning with '[', entries end at ';'.</summary>
        private static string WithoutCode(string feed)
        {
            string[] sections = System.Text.RegularExpressions.Regex.Split(feed, @"(?<=[\r\n])(?=\[)");
            for (int i = 1; i < sections.Length; i++)
            {
                int body = sections[i].IndexOfAny(new[] { '\r', '\n' }) + 1;
                if (body == 0 || !sections[i].Substring(0, body).ToLowerInvariant().Contains("options")) continue;
                string[] entries = sections[i].Substring(body).Split(';');
                for (int e = 0; e < entries.Length; e++)
                {
                    string key = entries[e].Replace("\r", "").Replace("\n", "").Split('=')[0].Trim();
                    if (key == "code" || key == "codeMessage")
                        entries[e] = new string(entries[e].Where(c => c == '\r' || c == '\n').ToArray());
                }
                sections[i] = sections[i].Substring(0, body) + string.Join(";", entries);
            }
            return string.Concat(sections);
        }

        private static int Send(HttpListenerResponse response, int status, string text)
        {
            response.ContentType = "text/plain; charset=utf-8";
            return Write(response, status, Encoding.UTF8.GetBytes(text));
        }

        private static int Write(HttpListenerResponse response, int status, byte[] bytes)
        {
            response.StatusCode = status;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
            return status;
        }

        private static string Get(Dictionary<string, string> form, string name)
        {
            return form.TryGetValue(name, out string value) && value != null ? value : string.Empty;
        }

        /// <summary>Reads an application/x-www-form-urlencoded or multipart/form-data body.</summary>
        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            Dictionary<string, string> form = new Dictionary<string, string>(StringComparer.Ordinal);
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string type = request.ContentType ?? string.Empty;
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
            {
                string boundary = "--" + type.Substring(b + 9).Split(';')[0].Trim().Trim('"');
                foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
                {
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (split < 0) continue;
                    string headers = part.Substring(0, split);
                    int n = headers.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
                    if (n < 0) continue;
                    n += 6;
                    string name = headers.Substring(n, headers.IndexOf('"', n) - n);
                    string value = part.Substring(split + 4);
                    if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                    form[name] = value;
                }
                return form;
            }
            foreach (string pair in body.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                form[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return form;
        }
    }
}
