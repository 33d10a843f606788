// Stand-in: the torrent client's web interface, written from what TorrentSession, Torrent and
// TorrentFile send and read. It keeps its torrents in memory, applies each request to them and
// downloads nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UTorrentWebUI
{
    public class WebUIServer : IDisposable
    {
        #region Members

        // Status flags and column positions of a torrent row.
        const long Started = 1, Checked = 8, Paused = 32, Queued = 64, Loaded = 128;
        const int HashColumn = 0, StatusColumn = 1, LabelColumn = 11, QueueColumn = 17;

        private class Entry
        {
            public JArray Row;
            public JArray Files;
            public long Version;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _credentials;
        private readonly List<Entry> _torrents = new List<Entry>();
        // Each token is bound to the GUID cookie that was set with it.
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, long> _caches = new Dictionary<string, long>();
        private readonly List<KeyValuePair<long, string>> _removed = new List<KeyValuePair<long, string>>();
        private long _version;

        #endregion

        /// <summary>
        /// The optional file holds {"torrents": [row, ...], "files": {"HASH": [[name, size,
        /// downloaded, priority], ...]}}.
        /// </summary>
        public WebUIServer(int port, string username, string password, string torrentsFile)
        {
            // The listener binds only the loopback address, while the client's own web interface
            // can also be reached from other machines.
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

            if (torrentsFile != null)
            {
                var data = JObject.Parse(File.ReadAllText(torrentsFile));
                var files = (JObject)data["files"] ?? new JObject();
                foreach (JArray row in data["torrents"])
                    _torrents.Add(new Entry { Row = row, Files = (JArray)files[(string)row[HashColumn]] ?? new JArray() });
            }
        }

        public int Count
        {
            get { lock (_torrents) return _torrents.Count; }
        }

        /// <summary>
        /// Copies of the torrent rows, as a list reply would give them.
        /// </summary>
        public JArray Rows
        {
            get { lock (_torrents) return new JArray(_torrents.Select(t => t.Row.DeepClone())); }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                string reply;
                if (request.Headers["Authorization"] != "Basic " + _credentials)
                {
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"uTorrent\"");
                    reply = "invalid request";
                }
                else if (request.Url.AbsolutePath == "/gui/token.html")
                {
                    string token = Guid.NewGuid().ToString("N"), guid = Guid.NewGuid().ToString("N");
                    lock (_tokens) _tokens.Add(token, guid);
                    response.AppendCookie(new Cookie("GUID", guid));
                    response.ContentType = "text/html";
                    reply = "<html><div id='token' style='display:none;'>" + token + "</div></html>";
                }
                else if (request.Url.AbsolutePath == "/gui/")
                {
                    var query = ParseQuery(request.Url.Query);
                    string token = Value(query, "token");
                    string guid;
                    bool known;
                    lock (_tokens) known = token != null && _tokens.TryGetValue(token, out guid) && request.Cookies["GUID"]?.Value == guid;
                    if (known)
                    {
                        response.ContentType = "text/plain";
                        reply = Handle(query).ToString(Formatting.None);
                    }
                    else
                    {
                        response.StatusCode = 400;
                        reply = "invalid request";
                    }
                }
                else
                {
                    response.StatusCode = 404;
                    reply = "not found";
                }

                Console.WriteLine("[WebUI] {0} {1}", response.StatusCode, request.Url.PathAndQuery);
                byte[] body = Encoding.UTF8.GetBytes(reply);
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static List<KeyValuePair<string, string>> ParseQuery(string query)
        {
            var result = new List<KeyValuePair<string, string>>();
            foreach (string part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
                result.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value)));
            }
            return result;
        }

        private static string Value(List<KeyValuePair<string, string>> query, string key)
        {
            return query.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault();
        }

        private JObject Handle(List<KeyValuePair<string, string>> query)
        {
            // The build is always 1 here, while the client answers with its own build number.
            var reply = new JObject { ["build"] = 1 };
            string action = Value(query, "action");
            var hashes = query.Where(p => p.Key == "hash").Select(p => p.Value).ToList();

            if (action == "add-url")
            {
                AddUrl(Value(query, "s"));
                return reply;
            }

            lock (_torrents)
            {
                var targets = _torrents.Where(t => hashes.Contains((string)t.Row[HashColumn])).ToList();
                switch (action)
                {
                    case null:
                        break;
                    case "start":
                        targets.ForEach(t => SetStatus(t, Started | Queued, Paused));
                        break;
                    case "forcestart":
                        targets.ForEach(t => SetStatus(t, Started, Queued | Paused));
                        break;
                    case "stop":
                        targets.ForEach(t => SetStatus(t, 0, Started | Queued | Paused));
                        break;
                    case "pause":
                        targets.ForEach(t => SetStatus(t, Paused, 0));
                        break;
                    case "queueup":
                    case "queuedown":
                        targets.ForEach(t => MoveInQueue(t, action == "queueup" ? -1 : 1));
                        break;
                    // Here removedata only drops the row, as remove does, while the client also
                    // deletes the torrent's downloaded data.
                    case "remove":
                    case "removedata":
                        foreach (var t in targets)
                        {
                            _torrents.Remove(t);
                            _removed.Add(new KeyValuePair<long, string>(++_version, (string)t.Row[HashColumn]));
                        }
                        break;
                    case "setprops":
                        // Only the label property is applied. The client's setprops also sets
                        // other properties, such as rate limits, which this ignores.
                        if (Value(query, "s") == "label")
                            targets.ForEach(t => Change(t, LabelColumn, Value(query, "v") ?? string.Empty));
                        break;
                    case "getfiles":
                        if (targets.Count > 0)
                            reply["files"] = new JArray(targets[0].Row[HashColumn], targets[0].Files.DeepClone());
                        break;
                    // Other actions the client knows, such as add-file, queuetop or queuebottom,
                    // throw here, and Serve answers them with status 500.
                    default:
                        throw new ArgumentException("Unknown action " + action);
                }

                if (Value(query, "list") == "1")
                    AddList(reply, Value(query, "cid"));
            }
            return reply;
        }

        /// <summary>
        /// A known cache id gets only what changed since it was given; any other the whole list.
        /// </summary>
        private void AddList(JObject reply, string cid)
        {
            long since;
            if (cid != null && _caches.TryGetValue(cid, out since))
            {
                reply["torrentp"] = new JArray(_torrents.Where(t => t.Version > since).Select(t => t.Row.DeepClone()));
                reply["torrentm"] = new JArray(_removed.Where(r => r.Key > since).Select(r => r.Value));
            }
            else
            {
                reply["torrents"] = new JArray(_torrents.Select(t => t.Row.DeepClone()));
            }

            string newCid = "c" + _caches.Count;
            _caches[newCid] = _version;
            // The client's list reply also carries a list of labels, which this reply leaves out.
            reply["torrentc"] = newCid;
        }

        private void Change(Entry torrent, int column, JToken value)
        {
            torrent.Row[column] = value;
            torrent.Version = ++_version;
        }

        private void SetStatus(Entry torrent, long set, long clear)
        {
            Change(torrent, StatusColumn, ((long)torrent.Row[StatusColumn] | set) & ~clear);
        }

        /// <summary>
        /// Swaps the torrent's queue place with the torrent one place before or after it.
        /// </summary>
        private void MoveInQueue(Entry torrent, int step)
        {
            long place = (long)torrent.Row[QueueColumn];
            var other = _torrents.FirstOrDefault(t => place > 0 && (long)t.Row[QueueColumn] == place + step);
            if (other != null)
            {
                Change(other, QueueColumn, place);
                Change(torrent, QueueColumn, place + step);
            }
        }

        /// <summary>
        /// "s" is URL or URL:COOKIE:cookies. What the URL gives is read as a .torrent; anything
        /// else adds nothing.
        /// </summary>
        private void AddUrl(string s)
        {
            // The client's add-url also takes magnet links. Here such a link fails to fetch, so
            // nothing is added.
            if (string.IsNullOrEmpty(s))
                return;
            string url = s, cookies = null;
            int at = s.IndexOf(":COOKIE:", StringComparison.Ordinal);
            if (at >= 0)
            {
                url = s.Substring(0, at);
                cookies = s.Substring(at + ":COOKIE:".Length);
            }

            byte[] data;
            try
            {
                using (var client = new HttpClient())
                {
                    var message = new HttpRequestMessage(HttpMethod.Get, url);
                    if (!string.IsNullOrEmpty(cookies))
                        message.Headers.TryAddWithoutValidation("Cookie", cookies);
                    var response = client.Send(message);
                    response.EnsureSuccessStatusCode();
                    data = response.Content.ReadAsByteArrayAsync().Result;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("add-url: " + ex.Message);
                return;
            }

            var reader = new Bencode(data);
            Dictionary<string, object> info;
            try
            {
                info = (Dictionary<string, object>)((Dictionary<string, object>)reader.Read())["info"];
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("add-url: not a torrent: " + ex.Message);
                return;
            }

            string name = Encoding.UTF8.GetString((byte[])info["name"]);
            var files = new JArray();
            if (info.ContainsKey("files"))
            {
                foreach (Dictionary<string, object> file in (List<object>)info["files"])
                {
                    string path = string.Join("/", ((List<object>)file["path"]).Select(p => Encoding.UTF8.GetString((byte[])p)));
                    files.Add(new JArray(path, (long)file["length"], 0L, 2L));
                }
            }
            else
            {
                files.Add(new JArray(name, (long)info["length"], 0L, 2L));
            }
            long size = files.Sum(f => (long)f[1]);
            string hash = Convert.ToHexString(SHA1.HashData(data.AsSpan(reader.InfoStart, reader.InfoEnd - reader.InfoStart)));

            lock (_torrents)
            {
                if (_torrents.Any(t => (string)t.Row[HashColumn] == hash))
                    return;
                long queue = _torrents.Select(t => (long)t.Row[QueueColumn]).DefaultIfEmpty(0).Max() + 1;
                var row = new JArray(hash, Started | Checked | Queued | Loaded, name, size, 0L, 0L, 0L, 0L, 0L, 0L, -1L,
                    string.Empty, 0L, 0L, 0L, 0L, 0L, queue, size);
                _torrents.Add(new Entry { Row = row, Files = files, Version = ++_version });
            }
        }
    }
}
