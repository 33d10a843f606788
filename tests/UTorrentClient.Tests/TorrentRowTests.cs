/*
 * Checks how one torrent row, parsed from the web interface's JSON array, becomes display values,
 * and how the shared size and time formatters render numbers. Rows are built from JSON text and
 * passed to the Torrent constructor with a null second argument. Progress in these rows counts per
 * mille, so 1000 means complete.
 */
using System;
using Newtonsoft.Json;
using UTorrentClient;
using Xunit;
using static UTorrentClient.TorrentStatus;

namespace UTorrentClient.Tests
{
    public class TorrentRowTests
    {
        /// <summary>
        /// Only the status flags and the progress vary, and every other field is fixed, so the
        /// display status can depend on those two alone.
        /// </summary>
        private static Torrent Row(TorrentStatus status, long progress)
        {
            var row = (JavaScriptArray)JavaScriptConvert.DeserializeObject(
                "[\"H\", " + (long)status + ", \"n\", 1, " + progress + ", 0, 0, 0, 0, 0, -1, \"\", 0, 0, 0, 0, 0, 1, 0]");
            return new Torrent(row, null);
        }

        [Fact]
        public void RowFromJsonGivesDisplayValues()
        {
            var reply = (JavaScriptObject)JavaScriptConvert.DeserializeObject(
                "{\"torrents\": [[\"ABC\", 201, \"Linux ISO\", 1610612736, 455, 0, 0, 1500, 0, 2048, 3720, \"os\", 1, 2, 3, 4, 65536, 1, 1000]]}");
            var torrent = new Torrent((JavaScriptArray)((JavaScriptArray)reply["torrents"])[0], null);

            // 455 per mille shows as 45.5 percent. 1610612736 bytes is 1.5 × 1024³, so it shows as
            // "1.5Gb". An ETA of 3720 seconds is 62 minutes, which shows as "1h 2m".
            Assert.Equal("ABC", torrent.Hash);
            Assert.Equal(DisplayTorrentStatus.Downloading, torrent.DisplayStatus);
            Assert.Equal(45.5, torrent.DisplayProgress);
            Assert.Equal("1.5Gb", torrent.DisplaySize);
            Assert.Equal("1h 2m", torrent.DisplayETA);
        }

        /// <summary>
        /// The cases fix the precedence: Paused beats Started and Queued, Checking beats Error, and
        /// Started without Queued is forced. Progress 1000 against 999 splits seeding from
        /// downloading and finished from stopped.
        /// </summary>
        [Theory]
        [InlineData(Started | Paused | Queued, 500, DisplayTorrentStatus.Paused)]
        [InlineData(Started | Queued, 500, DisplayTorrentStatus.Downloading)]
        [InlineData(Started, 500, DisplayTorrentStatus.DownloadingForced)]
        [InlineData(Started | Queued, 1000, DisplayTorrentStatus.Seeding)]
        [InlineData(Started, 1000, DisplayTorrentStatus.SeedingForced)]
        [InlineData(Checking | Error, 500, DisplayTorrentStatus.Checking)]
        [InlineData(Error, 500, DisplayTorrentStatus.Error)]
        [InlineData(Queued, 500, DisplayTorrentStatus.QueuedDownload)]
        [InlineData(Queued, 1000, DisplayTorrentStatus.QueuedSeed)]
        [InlineData(Checked, 1000, DisplayTorrentStatus.Finished)]
        [InlineData(Checked, 999, DisplayTorrentStatus.Stopped)]
        public void StatusFlagsGiveOneDisplayStatus(TorrentStatus status, long progress, DisplayTorrentStatus expected)
        {
            Assert.Equal(expected, Row(status, progress).DisplayStatus);
        }

        /// <summary>
        /// 1024 still shows in bytes. In these cases Kb and Mb come out whole, so 1536 gives "2Kb".
        /// Tb keeps one decimal, so 1.5 × 1024⁴ gives "1.5Tb".
        /// </summary>
        [Theory]
        [InlineData(1024L, "1024b")]
        [InlineData(1536L, "2Kb")]
        [InlineData(1572864L, "2Mb")]
        [InlineData(3221225472L, "3Gb")]
        [InlineData(1649267441664L, "1.5Tb")]
        public void SizesStepBy1024(long size, string expected)
        {
            Assert.Equal(expected, DisplayFunctions.FormatSize(size));
        }

        /// <summary>
        /// 93900 seconds is 1 day, 2 hours and 5 minutes, and the minutes are dropped. A span under
        /// a minute shows one part only.
        /// </summary>
        [Theory]
        [InlineData(93900, "1d 2h")]
        [InlineData(3720, "1h 2m")]
        [InlineData(125, "2m 5s")]
        [InlineData(5, "5s")]
        public void TimeSpansShowTheTwoLargestParts(int seconds, string expected)
        {
            Assert.Equal(expected, DisplayFunctions.FormatTimeSpan(TimeSpan.FromSeconds(seconds)));
        }
    }
}
