/*
 * Maps a torrent's DisplayTorrentStatus to an image path for the current theme. The folder prefix
 * comes from App.GetResourcePathForCurrentTheme, and a file name chosen by status is appended to
 * it. Forced and unforced variants of downloading share one icon, and so do those of seeding.
 */
using System;
using System.Windows.Data;
using UTorrentClient;

namespace uView.Converters
{
	public class StatusToImageConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var status = (DisplayTorrentStatus)value;

			// The file name is concatenated straight onto this prefix, so any separator must
			// already be part of the prefix.
			var path = App.GetResourcePathForCurrentTheme();

			switch (status)
			{
				case DisplayTorrentStatus.Downloading:
				case DisplayTorrentStatus.DownloadingForced:
					path += "Download.png";
					break;
				case DisplayTorrentStatus.QueuedDownload:
					path += "QueuedDownload.png";
					break;
				case DisplayTorrentStatus.Seeding:
				case DisplayTorrentStatus.SeedingForced:
					path += "Upload.png";
					break;
				case DisplayTorrentStatus.QueuedSeed:
					path += "QueuedUpload.png";
					break;
				case DisplayTorrentStatus.Checking:
					path += "Checking.png";
					break;
				case DisplayTorrentStatus.Error:
					path += "Error.png";
					break;
				case DisplayTorrentStatus.Paused:
					path += "Pause.png";
					break;
				case DisplayTorrentStatus.Stopped:
					path += "Stop.png";
					break;
				case DisplayTorrentStatus.Finished:
					path += "Check.png";
					break;
				// A status with no icon yields an empty string rather than the bare theme folder.
				default:
					path = string.Empty;
					break;
			}

			return path;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
