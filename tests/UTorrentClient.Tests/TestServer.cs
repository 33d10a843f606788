using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using UTorrentWebUI;
using Xunit;

namespace UTorrentClient.Tests
{
    /// <summary>
    /// The web interface stand-in on a free port with four torrents, and a session logged on to it.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        // Downloading "Linux ISOs", seeding "os", finished, and stopped unfinished.
        public const string Torrents = @"{""torrents"": [
            [""AAA"", 201, ""Debian"", 1000, 500, 500, 0, 0, 10, 1024, 60, ""Linux ISOs"", 1, 2, 3, 4, 0, 1, 500],
            [""BBB"", 201, ""Ubuntu"", 2000, 1000, 2000, 0, 0, 2048, 0, -1, ""os"", 1, 2, 3, 4, 0, 2, 0],
            [""CCC"", 136, ""Sintel"", 3000, 1000, 3000, 0, 0, 0, 0, -1, """", 0, 0, 0, 0, 0, -1, 0],
            [""DDD"", 136, ""Arch"", 4000, 200, 800, 0, 0, 0, 0, -1, """", 0, 0, 0, 0, 0, 3, 3200]],
            ""files"": {""AAA"": [[""debian.iso"", 1000, 999, 3], [""readme.txt"", 10, 0, 0]]}}";

        public readonly WebUIServer Server;
        public readonly TorrentSession Session = new TorrentSession();
        public readonly List<TorrentSession.RequestCompletedEventArgs> Completed = new List<TorrentSession.RequestCompletedEventArgs>();
        public readonly int Port = FreePort();

        public TestServer(string password = "secret", bool logon = true)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Torrents);
            Server = new WebUIServer(Port, "admin", "secret", file);
            Server.Start();
            File.Delete(file);

            Session.RequestCompleted += (s, e) => { lock (Completed) Completed.Add(e); };
            if (logon)
                Session.Logon("127.0.0.1", (short)Port, "admin", password);
        }

        /// <summary>
        /// A free port that fits the session's short port.
        /// </summary>
        public static int FreePort()
        {
            while (true)
            {
                int port = Random.Shared.Next(20000, short.MaxValue);
                try
                {
                    var listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch (SocketException) { }
            }
        }

        /// <summary>
        /// Polls the condition on the UI thread, asking for the list between tries, for at most a
        /// minute, so a busy machine has time.
        /// </summary>
        public void WaitFor(Func<bool> condition, bool poll = true)
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!Deployment.Current.Dispatcher.Invoke(condition))
            {
                if (DateTime.UtcNow > deadline)
                    lock (Completed)
                        Assert.Fail("timed out, " + Session.ConnectionStatus + ": " + string.Join("; ", Completed.Select(c => c.Exception)));
                if (poll && Session.ConnectionStatus == ConnectionStatus.Connected)
                    Session.UpdateLists();
                Thread.Sleep(100);
            }
        }

        public Torrent Get(string hash)
        {
            return Deployment.Current.Dispatcher.Invoke(() => Session.TorrentsAll.FirstOrDefault(t => t.Hash == hash));
        }

        /// <summary>
        /// Names of the list that holds the torrent, all and label lists left out.
        /// </summary>
        public string StatusListOf(string hash)
        {
            return Deployment.Current.Dispatcher.Invoke(() => new[] { Session.TorrentsDownloading, Session.TorrentsSeeding, Session.TorrentsFinished }
                .Single(l => l.Any(t => t.Hash == hash)).Name);
        }

        public void Dispose()
        {
            Deployment.Current.Dispatcher.Invoke(() => Session.Dispose());
            Server.Dispose();
        }
    }
}
