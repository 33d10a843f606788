using Newtonsoft.Json;
using UTorrentClient;
using Xunit;

namespace UTorrentClient.Tests
{
    public class TorrentRowTests
    {
        [Fact]
        public void RowFromJsonGivesDisplayValues()
        {
            var reply = (JavaScriptObject)JavaScriptConvert.DeserializeObject(
                "{\"torrents\": [[\"ABC\", 201, \"Linux ISO\", 1610612736, 455, 0, 0, 1500, 0, 2048, 3720, \"os\", 1, 2, 3, 4, 65536, 1, 1000]]}");
            var torrent = new Torrent((JavaScriptArray)((JavaScriptArray)reply["torrents"])[0], null);

            Assert.Equal("ABC", torrent.Hash);
            Assert.Equal(DisplayTorrentStatus.Downloading, torrent.DisplayStatus);
            Assert.Equal(45.5, torrent.DisplayProgress);
            Assert.Equal("1.5Gb", torrent.DisplaySize);
            Assert.Equal("1h 2m", torrent.DisplayETA);
        }
    }
}
