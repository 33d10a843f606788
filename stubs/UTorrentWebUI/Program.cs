// Stand-in: starts the torrent client's web interface stand-in.
// Usage: UTorrentWebUI PORT USER PASSWORD [TORRENTS.json]
using System;
using System.Threading;

namespace UTorrentWebUI
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: UTorrentWebUI PORT USER PASSWORD [TORRENTS.json]");
                return 2;
            }

            using (var server = new WebUIServer(int.Parse(args[0]), args[1], args[2], args.Length > 3 ? args[3] : null))
            {
                server.Start();
                Console.WriteLine("Web interface stand-in on http://127.0.0.1:{0}/gui/ ({1} torrents); Ctrl+C stops it.", args[0], server.Count);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
