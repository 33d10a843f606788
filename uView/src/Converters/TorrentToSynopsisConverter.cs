/*
 * Produces a one-line summary of a Torrent whose content depends on its DisplayStatus. Downloading
 * shows ETA, download speed and seeds, and seeding shows ratio, upload speed and peers. Checking
 * and error get fixed messages, while stopped, paused and finished torrents show size or ratio
 * details. A null torrent gives an empty string.
 */
using System;
using System.Windows.Data;
using UTorrentClient;

namespace uView.Converters
{
	public class TorrentToSynopsisConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var torrent = (Torrent)value;

			string synopsis = string.Empty;

			// Returning early keeps a null torrent from being dereferenced in the switch below.
			if (torrent == null)
				return synopsis;

			// Any status without a case keeps the empty synopsis.
			switch (torrent.DisplayStatus)
			{
				case DisplayTorrentStatus.Downloading:
				case DisplayTorrentStatus.DownloadingForced:
				case DisplayTorrentStatus.QueuedDownload:
					synopsis = "ETA: " + torrent.DisplayETA + "  DL: " + torrent.DisplayDownloadSpeed + "  Seeds: " + torrent.DisplaySeeds;
					break;
				case DisplayTorrentStatus.Seeding:
				case DisplayTorrentStatus.SeedingForced:
				case DisplayTorrentStatus.QueuedSeed:
					// The "0.00" format always gives two decimals, so a ratio of 1.5 shows as
					// "1.50".
					synopsis = "Ratio: " + torrent.DisplayRatio.ToString("0.00") + "  UL: " + torrent.DisplayUploadSpeed + "  Peers: " + torrent.DisplayPeers;
					break;
				case DisplayTorrentStatus.Checking:
					synopsis = "Checking...";
					break;
				case DisplayTorrentStatus.Error:
					synopsis = "Problem with this torrent";
					break;
				case DisplayTorrentStatus.Stopped:
				case DisplayTorrentStatus.Paused:
					// Stopped or paused torrents with Progress under 1000 show remaining versus
					// total size plus seeds. At 1000 or above they show the same ratio-and-size
					// line as Finished.
					if (torrent.Progress < 1000)
						synopsis = "Size: " + torrent.DisplayRemaining + "/" + torrent.DisplaySize + "  Seeds: " + torrent.DisplaySeeds;
					else
						synopsis = "Ratio: " + torrent.DisplayRatio.ToString("0.00") + "  Size: " + torrent.DisplaySize;
					break;
				case DisplayTorrentStatus.Finished:
					synopsis = "Ratio: " + torrent.DisplayRatio.ToString("0.00") + "  Size: " + torrent.DisplaySize;
					break;
			}

			return synopsis;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
