/*
 * Keeps a polling session with a uTorrent web interface over HTTP. Logon requests /gui/token.html
 * with basic authentication and a fresh cookie container, extracts the token, marks the session
 * Connected and starts a timer. Each timer tick calls UpdateLists, which sends a list request
 * through CallUTorrent. The reply is deserialised and handled on the dispatcher, which sorts
 * torrent rows into the Downloading, Seeding and Finished lists, TorrentsAll and per-label lists.
 * Host, port, credentials, token and cookies must be set by Logon before any CallUTorrent call.
 * Every request result is reported through RequestCompleted and a ConnectionStatus change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace UTorrentClient
{
    public class TorrentSession : INotifyPropertyChanged, IDisposable
    {
        #region Members

        /// <summary>
        /// Period of the polling timer in milliseconds, so the list is refreshed every 5 seconds.
        /// </summary>
        const int _timerInterval = 5000;

        #region Events

        /// <summary>
        /// A delegate type for hooking up utorrent request completed notifications.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">A RequestCompletedEventArgs that contains the event data.</param>
        public delegate void RequestCompletedHandler(object source, 
            RequestCompletedEventArgs e);

        /// <summary>
        /// Raised when a request to the uTorrent server is completed
        /// </summary>
        public event RequestCompletedHandler RequestCompleted;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Object specific definitions

        /// <summary>
        /// The sender argument is ignored and this instance is always passed. Timer ticks and web
        /// callbacks run off the UI thread, so the event is posted to the dispatcher when called
        /// from them.
        /// </summary>
        private void OnPropertyChanged(Object sender, String propertyName)
        {
            if (PropertyChanged != null)
            {
                if (Deployment.Current.Dispatcher.CheckAccess())
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                else
                    Deployment.Current.Dispatcher.BeginInvoke(PropertyChanged,
                        this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// The token request still in flight. LocalCallBack_Logon returns early when this is null,
        /// so a response arriving after Logoff or after a completed logon is dropped.
        /// </summary>
        private HttpWebRequest _logonWebRequest;

        private string _host;
        private short _port;
        private string _username;
        private string _password;
        /// <summary>
        /// Extracted from the token page and placed in the query string of every CallUTorrent
        /// request.
        /// </summary>
        private string _token;
        /// <summary>
        /// Created again on each Logon and shared by every later request, so the cookie set during
        /// logon is sent back.
        /// </summary>
        private CookieContainer _cookies;
        
        /// <summary>
        /// Created only by a successful logon callback; Logon, Logoff, a failed logon and Dispose
        /// all dispose it.
        /// </summary>
        private Timer _timer;
        
        ConnectionStatus _connectionStatus;
        public ConnectionStatus ConnectionStatus 
        {
            get { return _connectionStatus; }
            private set 
            {
                // PropertyChanged is raised only when the value actually changes, so repeated
                // Connected results from each poll do not flood listeners.
                if (_connectionStatus != value)
                {
                    _connectionStatus = value;
                    OnPropertyChanged(this, "ConnectionStatus");
                }
            }
        }

        #region Listviews
        public TorrentList TorrentsFinished { get; private set; }
        public TorrentList TorrentsDownloading { get; private set; }
        public TorrentList TorrentsSeeding { get; private set; }
        /// <summary>
        /// AddNewTorrent puts each new torrent in TorrentsAll and in exactly one of the three
        /// status lists; the Update methods move it by removing it before adding it elsewhere.
        /// </summary>
        public TorrentList TorrentsAll { get; private set; }
        #endregion

        /// <summary>
        /// Starts with the four fixed lists in the order All, Downloading, Seeding, Finished; label
        /// lists are appended and removed after them as labels appear and disappear.
        /// </summary>
        public ObservableCollection<TorrentList> TorrentLists { get; private set; }

        #region Calcualted Properties
        public Int64 DownloadSpeed
        {
            // Recomputed from TorrentsAll on every read rather than stored.
            get { return CalcDownloadSpeed(); }
        }

        public Int64 UploadSpeed
        {
            get { return CalcUploadSpeed(); }
        }

        public String fUploadSpeed
        {
            // For example, 2048 bytes per second formats as "2" plus the SizeUnit name for one
            // division, followed by "/s".
            get { return DisplayFunctions.FormatSize(UploadSpeed) + "/s"; }
        }

        public String fDownloadSpeed
        {
            get { return DisplayFunctions.FormatSize(DownloadSpeed) + "/s"; }
        }
        #endregion

        #endregion

        #region Public Methods
        #region Constructor
        /// <summary>
        /// Sent as cid on each list request. An empty value asks for the whole list; after a reply
        /// carrying "torrentc", that value is sent instead. The handler accepts either a full
        /// "torrents" array or a "torrentp" array plus "torrentm" removals.
        /// </summary>
        private String _lastCache = String.Empty;
        /// <summary>
        /// Counts timer ticks spent in any state other than Connected.
        /// </summary>
        private int _disconnectedCount;

        public TorrentSession()
        {
            ConnectionStatus = ConnectionStatus.Unconnected;

            TorrentsAll = new TorrentList("all", false);
            TorrentsDownloading = new TorrentList("downloading", false);
            TorrentsFinished = new TorrentList("finished", false);
            TorrentsSeeding = new TorrentList("seeding", false);

            TorrentLists = new ObservableCollection<TorrentList>();
            TorrentLists.Add(TorrentsAll);
            TorrentLists.Add(TorrentsDownloading);
            TorrentLists.Add(TorrentsSeeding);
            TorrentLists.Add(TorrentsFinished);
        }
        #endregion

        /// <summary>
        /// While not Connected, each tick still polls and adds one to the count, which goes from 0
        /// to 6 over six ticks. On the seventh tick the count of 6 is over 5, so Logon runs; with a
        /// 5-second period that is about 30 seconds. Logon disposes the timer, so ticks stop until
        /// a logon succeeds. The count drops back to 0 on the first tick after the status is
        /// Connected again.
        /// </summary>
        private void _timer_callback(Object source)
        {
            if (ConnectionStatus == ConnectionStatus.Connected)
            {
                _disconnectedCount = 0;
                UpdateLists();
            }
            else if (_disconnectedCount > 5)
            {
                //Try open connection again
                Logon();
            }
            else
            {
                UpdateLists();
                _disconnectedCount++;
            }
        }

        public void Logon(string Hostname, 
                          short Port,
                          string Username, 
                          string Password)
        {
            // Logoff runs first, stopping the timer, aborting any pending token request and
            // emptying the lists before the new server is used.
            Logoff();

            _host = Hostname;
            _port = Port;
            _username = Username;
            _password = Password;

            Logon();
        }

        /// <summary>
        /// Uses the stored host, port and credentials. The timer callback also calls this to
        /// reconnect.
        /// </summary>
        public void Logon()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            ConnectionStatus = ConnectionStatus.Connecting;

            try
            {
                string url =
                    String.Format(
                        "http://{0}:{1}/gui/token.html", _host, _port);
                
                _logonWebRequest = WebRequest.Create(url) as HttpWebRequest;
            }
            catch
            {
                ConnectionStatus = ConnectionStatus.InitialConnectionFailed;
                RequestCompleted(this, new RequestCompletedEventArgs(
                    new ArgumentException(
                    "Host and Port parameters are not a valid Uri")));
                return;
            }

            // A cookie container is set on the token request so the session cookie it returns is
            // kept and sent again with every later call.
            _logonWebRequest.CookieContainer = _cookies = new CookieContainer();
            // Basic authentication: "username:password" encoded as UTF-8, then Base64.
            _logonWebRequest.Headers[HttpRequestHeader.Authorization] =
                "Basic " + Convert.ToBase64String(
                Encoding.UTF8.GetBytes(_username + ":" + _password));

            // The response is handled on a callback thread in LocalCallBack_Logon, so this method
            // returns while the status is still Connecting.
            _logonWebRequest.BeginGetResponse(LocalCallBack_Logon, null);
        }

        #region LocalCallBack_Logon
        private void LocalCallBack_Logon(IAsyncResult ar)
        {
            if (_logonWebRequest == null)
                return;

            try
            {
                using var response = _logonWebRequest.EndGetResponse(ar);
                using var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                String text = reader.ReadToEnd();

                // Captures the text inside a div whose id is token in either quote style; for
                // instance <div id='token'>abc</div> yields "abc" from group 1.
                const string pattern = ".*<div[^>]*id=[\"']token[\"'][^>]*>([^<]*)</div>.*";
                Regex r = new Regex(pattern);
                Match m = r.Match(text);

                _token = m.Result("$1");
                ConnectionStatus = ConnectionStatus.Connected;
                // Clearing the pending request here makes any later callback for it return early.
                _logonWebRequest = null;

                if (_timer == null)
                {
                    // A due time of 0 makes the first poll run at once, then every 5000 ms; an
                    // existing timer is left in place.
                    _timer = new Timer(_timer_callback, null, 0, _timerInterval);
                }
            }
            catch (Exception ex)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                ConnectionStatus = ConnectionStatus.InitialConnectionFailed;
                RequestCompleted(this, new RequestCompletedEventArgs(ex));
            }
        }
        #endregion

        #region Logoff
        public void Logoff()
        {
            // Errors from disposing the timer or aborting the request are swallowed, so the reset
            // below always runs.
            try
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                if (_logonWebRequest != null)
                {
                    _logonWebRequest.Abort();
                    _logonWebRequest = null;
                }
            }
            catch (Exception) { }
            _logonWebRequest = null;
            ConnectionStatus = ConnectionStatus.Unconnected;
            // The lists are cleared below, so the next poll must ask for the whole list again.
            _lastCache = String.Empty;

            // A snapshot is iterated because removing label lists from TorrentLists while
            // enumerating it directly would throw. The four fixed lists stay but are emptied.
            foreach (TorrentList l in TorrentLists.ToList())
            {
                l.Clear();

                if (l.IsLabelFilter)
                    TorrentLists.Remove(l);
            }
        }
        #endregion

        #region UpdateLists
        /// <summary>
        /// The reply handler runs on the dispatcher through CallUTorrent_AsyncCallback, so the
        /// lists change on the UI thread whenever it is available.
        /// </summary>
        public void UpdateLists()
        {
            CallUTorrent("list=1&cid=" + _lastCache,
                delegate(JavaScriptObject r)
                {
                    try
                    {
                        #region Get/Set new cache

                        if (r.ContainsKey("torrentc"))
                            _lastCache = (string)r["torrentc"];

                        #endregion

                        #region Update Torrents

                        JavaScriptArray torrents = null;

                        // "torrentp" is checked before "torrents"; only one of the two arrays is
                        // processed.
                        if (r.ContainsKey("torrentp"))
                            torrents = (JavaScriptArray)r["torrentp"];
                        else if (r.ContainsKey("torrents"))
                            torrents = (JavaScriptArray)r["torrents"];

                        if (torrents != null)
                        {
                            // Element 0 of each row is the hash. The row is checked against
                            // Downloading, then Seeding, then Finished, and the first list holding
                            // that hash updates the torrent; a hash in none of them becomes a new
                            // Torrent.
                            for (int i = 0; i < torrents.Count; i++)
                            {
                                //Check if Downloading
                                if (UpdateDownloading(
                                (JavaScriptArray)torrents[i])) { continue; }

                                //Check if Seeding
                                if (UpdateSeeding(
                                (JavaScriptArray)torrents[i])) { continue;}

                                //Check if Finished
                                if (UpdateFinished(
                                    (JavaScriptArray)torrents[i])) { continue; }

                                AddNewTorrent((JavaScriptArray)torrents[i]);
                            }
                        }

                        #endregion

                        #region Remove torrents

                        // Each hash listed under "torrentm" is removed from every list; entries
                        // that are not strings are skipped.
                        if (r.ContainsKey("torrentm"))
                        {
                            var hashesToMinus = (JavaScriptArray)r["torrentm"];
                            foreach (var hashToMinus in hashesToMinus)
                            {
                                var s = hashToMinus as string;
                                if (s != null)
                                    RemoveTorrent(s);
                            }
                        }

                        #endregion

                    }
                    catch (Exception e)
                    {
                        RequestCompleted(this, new RequestCompletedEventArgs(e));
                    }
                });
        }
        #endregion

        /// <summary>
        /// Returns true when the hash is already in TorrentsDownloading, after replacing its data.
        /// A Progress of 1000 or more moves it to Seeding when the Started or Queued flag is set,
        /// and otherwise to Finished. SingleOrDefault throws if the hash appears twice, and the
        /// caller's catch reports that.
        /// </summary>
        private bool UpdateDownloading(JavaScriptArray torrentData)
        {
            var hash = torrentData[0] as string;
            Torrent t = TorrentsDownloading.SingleOrDefault(
                delegate(Torrent tl) { return tl.Hash == hash; });

            if (t != null)
            {
                t.TorrentData = torrentData;
                if (t.Progress >= 1000)
                {
                    TorrentsDownloading.Remove(t);

                    if (((t.Status & TorrentStatus.Started) == TorrentStatus.Started) || 
                        ((t.Status & TorrentStatus.Queued) == TorrentStatus.Queued))
                        TorrentsSeeding.Add(t);
                    else
                        TorrentsFinished.Add(t);
                }
                CheckLabelTorrentList(t);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A seeding torrent with neither the Started nor the Queued flag moves to Finished;
        /// otherwise it stays where it is with its data refreshed.
        /// </summary>
        private bool UpdateSeeding(JavaScriptArray torrentData)
        {
            var hash = torrentData[0] as string;
            Torrent t = TorrentsSeeding.SingleOrDefault(
                delegate(Torrent tl) { return tl.Hash == hash; });

            if (t != null)
            {
                t.TorrentData = torrentData;
                if (((t.Status & TorrentStatus.Started) != TorrentStatus.Started) && 
                    (((t.Status & TorrentStatus.Queued) != TorrentStatus.Queued)))
                {
                    TorrentsSeeding.Remove(t);
                    TorrentsFinished.Add(t);
                }
                CheckLabelTorrentList(t);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A finished torrent with the Started or Queued flag set leaves Finished. It goes to
        /// Seeding if Progress is 1000 or more, or back to Downloading otherwise.
        /// </summary>
        private bool UpdateFinished(JavaScriptArray torrentData)
        {
            var hash = torrentData[0] as string;
            Torrent t = TorrentsFinished.SingleOrDefault(
                delegate(Torrent tl) { return tl.Hash == hash; });

            if (t != null)
            {
                t.TorrentData = torrentData;

                if (((t.Status & TorrentStatus.Started) == TorrentStatus.Started) || 
                    (((t.Status & TorrentStatus.Queued) == TorrentStatus.Queued)))
                {
                    TorrentsFinished.Remove(t);

                    if (t.Progress >= 1000)
                        TorrentsSeeding.Add(t);
                    else
                        TorrentsDownloading.Add(t);
                }
                CheckLabelTorrentList(t);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same sorting rules as the update methods: Progress below 1000 means
        /// Downloading, otherwise Seeding or Finished by the Started and Queued flags.
        /// </summary>
        private void AddNewTorrent(JavaScriptArray torrentData)
        {
            Torrent t = new Torrent(torrentData, this);

            if (t.Progress >= 1000)
            {
                if (((t.Status & TorrentStatus.Started) == TorrentStatus.Started) || 
                    (((t.Status & TorrentStatus.Queued) == TorrentStatus.Queued)))
                    TorrentsSeeding.Add(t);
                else
                    TorrentsFinished.Add(t);
            }
            else
                TorrentsDownloading.Add(t);

            TorrentsAll.Add(t);

            AddToLabelTorrentList(t);
        }

        /// <summary>
        /// Finds the label list now holding the torrent and does nothing if its name still matches
        /// the label. Otherwise the torrent leaves that list, the list is dropped if now empty, and
        /// the torrent joins the list for its current label. For example, relabelling from "tv" to
        /// "movies" removes it from "tv" and adds it to "movies", creating that list if needed.
        /// </summary>
        private void CheckLabelTorrentList(Torrent torrent)
        {
            TorrentList tl;
            tl = TorrentLists.FirstOrDefault(delegate(TorrentList l) { return l.IsLabelFilter && l.Contains(torrent); });
            if (tl != null)
            {
                if (tl.Name != torrent.Label)
                {
                    tl.Remove(torrent);
                    if (tl.Count == 0)
                        TorrentLists.Remove(tl);
                }
                else
                    return;
            }

            AddToLabelTorrentList(torrent);
        }

        private void AddToLabelTorrentList(Torrent torrent)
        {
            // Torrents with a null or empty label belong to no label list.
            if (String.IsNullOrEmpty(torrent.Label))
                return;

            // Matching also requires IsLabelFilter, so a label such as "all" gets its own list
            // instead of joining a fixed list.
            TorrentList tl = TorrentLists.FirstOrDefault(delegate(TorrentList l) { return l.Name == torrent.Label && l.IsLabelFilter; });
            if (tl == null)
            {
                tl = new TorrentList(torrent.Label, true);
                TorrentLists.Add(tl);
            }
            tl.Add(torrent);
        }

        /// <summary>
        /// Removes the hash from every list in TorrentLists, TorrentsAll included, and returns true
        /// if any list held it.
        /// </summary>
        private bool RemoveTorrent(string hash)
        {
            Torrent t;
            bool removed = false;
            foreach (TorrentList l in TorrentLists)
            {
                t = l.SingleOrDefault(delegate(Torrent tl) { return tl.Hash == hash; });

                if (t != null)
                {
                    l.Remove(t);
                    removed = true;
                }
            }
            return removed;
        }

        #region StartNewTorrent
        public void StartNewTorrent(Uri uri)
        {
            // The original link text is escaped here, since CallUTorrent sends the request
            // unchanged.
            CallUTorrent(String.Format("action=add-url&s={0}", Uri.EscapeDataString(uri.OriginalString)));
        }

        public void StartNewTorrent(Uri uri, string cookies)
        {
            // The cookies follow the link after a ":COOKIE:" separator, and both parts are escaped
            // separately.
            CallUTorrent(String.Format("action=add-url&s={0}:COOKIE:{1}", 
                Uri.EscapeDataString(uri.OriginalString), Uri.EscapeDataString(cookies)));
        }
        #endregion

        #region CallUTorrent
        public void CallUTorrent(String request)
        {
            // Without a callback the reply is read but not parsed, though the status and
            // RequestCompleted are still updated.
            CallUTorrent(request, null);
        }

        public delegate void CallBackResponse(JavaScriptObject response);
        
        public void CallUTorrent( String request, 
                                  CallBackResponse callback )
        {
            // Callers escape their own values (SetLabel escapes the label, StartNewTorrent the
            // link), so the request is sent as it is and no percent sign is encoded twice.
            string fullAddress = "http://{0}:{1}/gui/?token={2}&{3}";
            // The token comes first in the query and the caller's request follows after an
            // ampersand.
            string finalAddress =
                string.Format(fullAddress, _host, _port, _token, request);

            HttpWebRequest webRequest =
                WebRequest.Create(finalAddress) as HttpWebRequest;

            // Shares the container filled during logon, so the session cookie goes with every
            // call.
            webRequest.CookieContainer = _cookies;
            webRequest.Headers[HttpRequestHeader.Authorization] =
                "Basic " + Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(_username + ":" + _password));

            // The request and callback travel as a two-element array, which
            // CallUTorrent_AsyncCallback unpacks in the same order.
            webRequest.BeginGetResponse(CallUTorrent_AsyncCallback, new object[] { webRequest, callback});
        }

        /// <summary>
        /// Any failure, including a network or HTTP error or a reply that does not deserialise to a
        /// JSON object, sets TemporarilyDisconnected, which the timer counts toward a reconnect.
        /// Success sets Connected, which clears that count on the next tick.
        /// </summary>
        private void CallUTorrent_AsyncCallback(IAsyncResult r)
        {
            try
            {
                object[] objs = (object[])r.AsyncState;
                HttpWebRequest webRequest = (HttpWebRequest)objs[0];
                CallBackResponse cb = (CallBackResponse)objs[1];

                using var response = webRequest.EndGetResponse(r);
                using var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                String text = reader.ReadToEnd();

                if (cb != null)
                {
                    JavaScriptObject jsr =
                        (JavaScriptObject)JavaScriptConvert.DeserializeObject(text);

                    // The callback runs directly when already on the UI thread and is posted to
                    // the dispatcher otherwise.
                    if (Deployment.Current.Dispatcher.CheckAccess())
                        cb(jsr);
                    else
                        Deployment.Current.Dispatcher.BeginInvoke(cb, jsr);
                }
                ConnectionStatus = ConnectionStatus.Connected;
                RequestCompleted(this, new RequestCompletedEventArgs());
            }
            catch (Exception e)
            {
                ConnectionStatus = ConnectionStatus.TemporarilyDisconnected;
                RequestCompleted(this, new RequestCompletedEventArgs(e));
            }
        }
        #endregion

        /// <summary>
        /// Runs only while Connected. Hashes of torrents not shown as Finished are batched into
        /// "&amp;hash=" fragments, and a request is sent whenever the batch passes 1024 characters.
        /// With 46-character fragments, 22 give 1012 and the 23rd gives 1058, which triggers a
        /// send.
        /// </summary>
        public void PauseAll()
        {
            if (ConnectionStatus == ConnectionStatus.Connected)
            {
                StringBuilder sb = new StringBuilder();
                foreach (Torrent t in TorrentsAll)
                {
                    if (t.DisplayStatus != DisplayTorrentStatus.Finished)
                        sb.AppendFormat("&hash={0}", t.Hash);

                    if (sb.Length > 1024)
                    {
                        CallUTorrent("action=pause" + sb);
                        sb = new StringBuilder();
                    }
                }
                // Sends what remains after the loop; nothing is sent when no torrent qualified.
                if (sb.Length > 0)
                    CallUTorrent("action=pause" + sb);
            }
        }

        /// <summary>
        /// Same batching as PauseAll, but the requests use action=start.
        /// </summary>
        public void ResumeAll()
        {
            if (ConnectionStatus == ConnectionStatus.Connected)
            {
                StringBuilder sb = new StringBuilder();
                foreach (Torrent t in TorrentsAll)
                {
                    if (t.DisplayStatus != DisplayTorrentStatus.Finished)
                        sb.AppendFormat("&hash={0}", t.Hash);

                    if (sb.Length > 1024)
                    {
                        CallUTorrent("action=start" + sb);
                        sb = new StringBuilder();
                    }
                }

                if (sb.Length > 0)
                    CallUTorrent("action=start" + sb);
            }
        }
        #endregion //Public Methods

        /// <summary>
        /// Sums the current value of each torrent in TorrentsAll; an empty list gives 0.
        /// </summary>
        private Int64 CalcDownloadSpeed()
        {
            Int64 result = 0;
            for (int i = 0; i < TorrentsAll.Count; i++)
                result += TorrentsAll[i].DownloadSpeed;

            return result;
        }

        private Int64 CalcUploadSpeed()
        {
            Int64 result = 0;
            for (int i = 0; i < TorrentsAll.Count; i++)
                result += TorrentsAll[i].UploadSpeed;

            return result;
        }

        /// <summary>
        /// Stops polling, empties every list, then removes all lists, fixed ones included, from
        /// TorrentLists.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
                _timer.Dispose();

            _timer = null;

            foreach (TorrentList l in TorrentLists)
                l.Clear();

            TorrentLists.Clear();
        }

        #region Nested Types
        /// <summary>
        /// The success constructor leaves Exception null; the failure constructor sets IsSuccessful
        /// to false and keeps the exception.
        /// </summary>
        public class RequestCompletedEventArgs : EventArgs
        {
            /// <summary>
            /// Initializes a new instance of the RequestCompletedEventArgs class
            /// with the exception that caused the failure.
            /// </summary>
            /// <param name="ex">The exception object that caused the failure</param>
            public RequestCompletedEventArgs(Exception ex)
            {
                IsSuccessful = false;
                Exception = ex;
            }


            /// <summary>
            /// Initializes a new instance of the RequestCompletedEventArgs class
            /// that signals a successful completion of the request.
            /// </summary>
            public RequestCompletedEventArgs()
            {
                IsSuccessful = true;
            }

            /// <summary>
            /// Returns the state of the request - true if it was successful,
            /// and false if failed.
            /// </summary>
            public bool IsSuccessful { get; set; }

            public Exception Exception { get; set; }
        }
        #endregion
    }
}
