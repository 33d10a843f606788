/*
 * Builds the window title for a connection state by starting from the app name, adding a trial
 * marker when AppSettings.IsTrial is set, then adding a phrase for the current ConnectionStatus.
 */
using System;
using System.Windows.Data;
using UTorrentClient;

namespace uView.Converters
{
	public class ConnectionStatusToTitleConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// This is a direct cast, so a bound value that is not a ConnectionStatus throws here.
			var status = (ConnectionStatus)value;

			string title = "μVIEW";

			if (AppSettings.IsTrial)
				title += " TRIAL";

			// A status with no case below leaves only the name and the optional trial marker.
			switch (status)
			{
				case ConnectionStatus.Unconnected:
					title += " - unconnected";
					break;
				case ConnectionStatus.Connecting:
					title += " - connecting...";
					break;
				case ConnectionStatus.Connected:
					title += " - connected";
					break;
				case ConnectionStatus.TemporarilyDisconnected:
					title += " - DISCONNECTED";
					break;
				case ConnectionStatus.InitialConnectionFailed:
					title += " - unable to connect";
					break;
			}

			return title;

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
