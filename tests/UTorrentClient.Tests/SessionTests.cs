/*
 * Drives the library's public calls end to end: each test builds its own TestServer in a using
 * block, and most first wait until the session has loaded the four torrents AAA, BBB, CCC and DDD,
 * then call TorrentSession and Torrent methods. Most calls return before their effect shows, so
 * most checks go through WaitFor on the state they need rather than following the call directly.
 * Results are read from the session and its lists and, where the client's view alone would not
 * prove it, from the server's own Rows, whose column 0 is the hash.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace UTorrentClient.Tests
{
    /// <summary>
    /// The library's public calls, through TorrentSession and Torrent against the web interface
    /// stand-in.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// Reads the label the server stores for a torrent: column 11 of the one row whose column 0
        /// is the hash; Single throws if the hash has no row or several.
        /// </summary>
        private static string Label(TestServer s, string hash)
        {
            return (string)s.Server.Rows.Single(r => (string)r[0] == hash)[11];
        }

        [Fact]
        public void LogonConnectsAndAWrongPasswordFails()
        {
            using (var s = new TestServer())
            {
                s.WaitFor(() => s.Session.TorrentsAll.Count == 4, poll: false);
                Assert.Equal(ConnectionStatus.Connected, s.Session.ConnectionStatus);
            }

            // Built with password "wrong", the server never lets the session in: the status must
            // end as InitialConnectionFailed and exactly one WebException must be recorded in
            // Completed; Assert.Single also fails if the failure were reported twice.
            using (var s = new TestServer(password: "wrong"))
            {
                s.WaitFor(() => s.Session.ConnectionStatus == ConnectionStatus.InitialConnectionFailed, poll: false);
                lock (s.Completed)
                    Assert.IsType<WebException>(Assert.Single(s.Completed).Exception);
            }
        }

        [Fact]
        public void ListsFollowFullAndCachedReplies()
        {
            using (var s = new TestServer())
            {
                s.WaitFor(() => s.Session.TorrentsAll.Count == 4);
                Assert.Equal("downloading", s.StatusListOf("AAA"));
                Assert.Equal("seeding", s.StatusListOf("BBB"));
                Assert.Equal("finished", s.StatusListOf("CCC"));
                Assert.Equal("downloading", s.StatusListOf("DDD"));
                // Order counts here: the four status lists come first, then the label lists.
                Assert.Equal(new[] { "all", "downloading", "seeding", "finished", "Linux ISOs", "os" },
                    s.Session.TorrentLists.Select(l => l.Name));

                // A stopped seed moves to finished, a started finished one back to seeding.
                s.Get("BBB").Stop();
                s.Get("CCC").Start();
                // Both moves must show before the checks below, which verify that the later
                // refreshes kept all four torrents and the name of BBB.
                s.WaitFor(() => s.Session.TorrentsFinished.Any(t => t.Hash == "BBB") && s.Session.TorrentsSeeding.Any(t => t.Hash == "CCC"));
                Assert.Equal(4, s.Get("BBB").Session.TorrentsAll.Count);
                Assert.Equal("Ubuntu", s.Get("BBB").Name);
            }
        }

        [Fact]
        public void TorrentActionsReachTheServer()
        {
            using (var s = new TestServer())
            {
                s.WaitFor(() => s.Session.TorrentsAll.Count == 4);
                var t = s.Get("DDD");
                t.Start();
                // Each action waits for its display status before the next one is made, so the
                // calls cannot overlap.
                s.WaitFor(() => t.DisplayStatus == DisplayTorrentStatus.Downloading);
                t.ForceStart();
                s.WaitFor(() => t.DisplayStatus == DisplayTorrentStatus.DownloadingForced);
                t.Pause();
                s.WaitFor(() => t.DisplayStatus == DisplayTorrentStatus.Paused);
                t.Stop();
                s.WaitFor(() => t.DisplayStatus == DisplayTorrentStatus.Stopped);
                t.QueueUp();
                // Traced: after QueueUp, DDD has 2 and BBB 3, so the two swapped places; QueueDown
                // below swaps them back to DDD 3 and BBB 2.
                s.WaitFor(() => t.DisplayQueueOrder == 2 && s.Get("BBB").DisplayQueueOrder == 3);
                t.QueueDown();
                s.WaitFor(() => t.DisplayQueueOrder == 3 && s.Get("BBB").DisplayQueueOrder == 2);
            }
        }

        [Fact]
        public void RemoveWithAndWithoutData()
        {
            using (var s = new TestServer())
            {
                s.WaitFor(() => s.Session.TorrentsAll.Count == 4);
                // AAA goes with its data and CCC without; either way the server must drop the row,
                // as its count of 2 shows.
                s.Get("AAA").Remove(true);
                s.Get("CCC").Remove(false);
                s.WaitFor(() => s.Session.TorrentsAll.Count == 2);
                Assert.Equal(2, s.Server.Count);
                Assert.Null(s.Get("AAA"));
                // This covers the label lists too, not only the four status lists.
                Assert.DoesNotContain(s.Session.TorrentLists, l => l.Any(t => t.Hash == "AAA" || t.Hash == "CCC"));
            }
        }

        [Fact]
        public void LabelWithASpaceArrivesAsTypedAndListsFollow()
        {
            using (var s = new TestServer())
            {
                s.WaitFor(() => s.Session.TorrentsAll.Count == 4);
                s.Get("BBB").SetLabel("Linux ISOs");
                s.WaitFor(() => s.Get("BBB").Label == "Linux ISOs");
                // The server must hold the label as typed, so the space must not arrive as a plus
                // sign or as %20.
                Assert.Equal("Linux ISOs", Label(s, "BBB"));
                // Moving BBB off "os" leaves that label on no torrent, so its list must go; the
                // one label list left, "Linux ISOs", then holds BBB and the torrent that already
                // had that label.
                s.WaitFor(() => !s.Session.TorrentLists.Any(l => l.Name == "os"));
                Assert.Equal(2, s.Session.TorrentLists.Single(l => l.IsLabelFilter).Count);

                // & and = would split a query parameter if sent unescaped; the label must come
                // back whole.
                s.Get("CCC").SetLabel("a&b=c");
                s.WaitFor(() => s.Get("CCC").Label == "a&b=c");
            }
        }

        [Fact]
        public void FilesAreListed()
        {
            using (var s = new TestServer())
            {
                s.WaitFor(() => s.Session.TorrentsAll.Count == 4);
                var t = s.Get("AAA");
                t.LoadFiles();
                // _files is read directly; LoadFiles returns before the list is filled.
                s.WaitFor(() => t._files.Count == 2, poll: false);
                var f = t._files[0];
                // For 999 of 1000 bytes, 99.9 percent, the expected Percent is 99, not 100.
                Assert.Equal(new object[] { "debian.iso", 1000L, 999L, 99, TorrentFilePriority.HIGH, "High" },
                    new object[] { f.FileName, f.FileSize, f.Downloaded, f.Percent, f.Priority, f.fPriority });
                Assert.Equal("Don't download", t._files[1].fPriority);
            }
        }

        [Fact]
        public void AddByUrlSendsCookiesAndIgnoresWhatIsNoTorrent()
        {
            // d4:infod6:lengthi5000e4:name8:test.isoee: a one-file torrent.
            byte[] torrent = Encoding.ASCII.GetBytes("d8:announce4:none4:infod6:lengthi5000e4:name8:test.isoee");
            // A second, local web site on its own free port serves the file that the torrent link
            // points to.
            int port = TestServer.FreePort();
            using (var web = new HttpListener())
            using (var s = new TestServer())
            {
                web.Prefixes.Add("http://127.0.0.1:" + port + "/");
                web.Start();
                Task.Run(() =>
                {
                    // The loop ends when the listener is disposed at the end of the test, since
                    // GetContext then throws and the task stops.
                    while (web.IsListening)
                    {
                        var c = web.GetContext();
                        // Only a request with the cookie sid=42 and key=2 intact gets the torrent;
                        // any other gets 403 and an empty body, still typed as a torrent.
                        bool ok = c.Request.Headers["Cookie"] == "sid=42" && c.Request.QueryString["key"] == "2";
                        c.Response.StatusCode = ok ? 200 : 403;
                        c.Response.ContentType = "application/x-bittorrent";
                        c.Response.OutputStream.Write(ok ? torrent : new byte[0]);
                        c.Response.Close();
                    }
                });
                s.WaitFor(() => s.Session.TorrentsAll.Count == 4);

                // A link whose query has several parameters reaches the site whole.
                var uri = new Uri("http://127.0.0.1:" + port + "/test.torrent?id=1&key=2");
                // Sent without the cookie, this link gets 403 and must add nothing; with the
                // cookie, the next call adds the torrent, so the count goes from 4 to 5, not 6.
                s.Session.StartNewTorrent(uri);
                s.Session.StartNewTorrent(uri, "sid=42");
                s.WaitFor(() => s.Session.TorrentsAll.Count == 5);

                var added = s.Session.TorrentsAll.Last();
                // The expected hash is the BitTorrent info hash: SHA-1 of the bencoded info
                // dictionary, given as uppercase hex by Convert.ToHexString.
                string hash = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.ASCII.GetBytes("d6:lengthi5000e4:name8:test.isoe")));
                Assert.Equal(new object[] { hash, "test.iso", 5000L, "downloading" },
                    new object[] { added.Hash, added.Name, added.Size, s.StatusListOf(added.Hash) });
                Assert.Equal(5, s.Server.Count);
            }
        }

        [Fact]
        public void PauseAllAndResumeAllLeaveFinishedAlone()
        {
            using (var s = new TestServer())
            {
                s.WaitFor(() => s.Session.TorrentsAll.Count == 4);
                s.Session.PauseAll();
                s.WaitFor(() => s.Get("AAA").DisplayStatus == DisplayTorrentStatus.Paused
                    && s.Get("BBB").DisplayStatus == DisplayTorrentStatus.Paused
                    && s.Get("DDD").DisplayStatus == DisplayTorrentStatus.Paused);
                Assert.Equal(DisplayTorrentStatus.Finished, s.Get("CCC").DisplayStatus);

                s.Session.ResumeAll();
                s.WaitFor(() => s.Get("DDD").DisplayStatus == DisplayTorrentStatus.Downloading
                    && s.Get("BBB").DisplayStatus == DisplayTorrentStatus.Seeding);
                // The server's own row is checked as well, so ResumeAll must have left CCC
                // unchanged there, not only in the session's view.
                Assert.Equal(136L, (long)s.Server.Rows.Single(r => (string)r[0] == "CCC")[1]);
            }
        }

        [Fact]
        public void SpeedTotals()
        {
            using (var s = new TestServer())
            {
                s.WaitFor(() => s.Session.TorrentsAll.Count == 4);
                // 1024 bytes per second is still shown in bytes, while 2058 is shown as 2Kb/s:
                // 2058 / 1024 is about 2.01, given as a whole number.
                Assert.Equal(new object[] { 1024L, 2058L, "1024b/s", "2Kb/s" },
                    new object[] { s.Session.DownloadSpeed, s.Session.UploadSpeed, s.Session.fDownloadSpeed, s.Session.fUploadSpeed });
            }
        }

        [Fact]
        public void LogoffDropsLabelListsAndLogonFillsThemAgain()
        {
            using (var s = new TestServer())
            {
                // Six lists: the four status lists and the two labels.
                s.WaitFor(() => s.Session.TorrentLists.Count == 6);
                s.Session.Logoff();
                // Logoff takes effect at once, with no wait: the status is Unconnected and the
                // label lists are gone, leaving the four status lists, all emptied.
                Assert.Equal(ConnectionStatus.Unconnected, s.Session.ConnectionStatus);
                Assert.Equal(4, s.Session.TorrentLists.Count);
                Assert.All(s.Session.TorrentLists, l => Assert.Empty(l));

                s.Session.Logon("127.0.0.1", (short)s.Port, "admin", "secret");
                // Logging on again must bring back both label lists.
                s.WaitFor(() => s.Session.TorrentLists.Count == 6, poll: false);
            }
        }
    }
}
