/*
 * Lists torrents in a pivot bound to App.TorrentSession. Before navigating to the detail, browser
 * or settings pages, handlers save the pivot's selected index, and the Loaded handler restores it,
 * clamped to the current item count. On load the page also shows a one-time welcome message while
 * the host or port is unset. Pause-all and resume-all act on the session only outside trial mode,
 * and in trial mode they offer the marketplace page instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using UTorrentClient;

namespace uView
{
	public partial class TorrentListPage : PhoneApplicationPage
	{
		/// <summary>
		/// Set after the first welcome message so that later Loaded events on this page instance
		/// don't show it again.
		/// </summary>
		bool _settingsMessageShown;
		/// <summary>
		/// -1 means no index has been saved yet, so Loaded leaves the pivot's own selection
		/// untouched.
		/// </summary>
		int _pivotSelectedIndex = -1;

		public TorrentListPage()
		{
			InitializeComponent();

			Loaded += new RoutedEventHandler(TorrentListPage_Loaded);
		}

		void TorrentListPage_Loaded(object sender, RoutedEventArgs e)
		{
			// An empty host or a port without a value both count as unconfigured.
			if (string.IsNullOrEmpty(AppSettings.Host) || !AppSettings.Port.HasValue)
			{
				if (!_settingsMessageShown)
				{
					_settingsMessageShown = true;
					MessageBox.Show("Welcome to μView. To view your torrents you will need to connect to your μTorrent or BitTorrent client by clicking the cog button below to edit your settings.", "μVIEW", MessageBoxButton.OK);
				}
			}

			// DataContext is assigned only when empty, so later loads keep the existing binding.
			if (DataContext == null)
			{
				DataContext = App.TorrentSession;
			}

			if (_pivotSelectedIndex > -1)
			{
				// Clamps a saved index that is now out of range, e.g. a saved 3 with two pivot
				// items becomes 1.
				if (_pivotSelectedIndex >= TorrentListPivot.Items.Count)
				{
					_pivotSelectedIndex = TorrentListPivot.Items.Count - 1;
				}
				this.TorrentListPivot.SelectedIndex = _pivotSelectedIndex;
			}

		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);
		}

		private void TorrentListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox lb = (ListBox)sender;

			// Resetting the selection at the end of this handler raises the event again with -1,
			// and that call stops here.
			if (lb.SelectedIndex == -1)
				return;

			// Saved before navigating away so the same pivot item is reselected when the page
			// loads again.
			_pivotSelectedIndex = this.TorrentListPivot.SelectedIndex;

			var torrent = (Torrent)lb.SelectedItem;
			NavigationService.Navigate(new Uri(@"/TorrentDetailPage.xaml?hash=" + torrent.Hash, UriKind.Relative));

			// Clearing the selection lets a tap on the same torrent raise SelectionChanged again.
			lb.SelectedIndex = -1;

		}

		private void AddNewMenuItem_Click(object sender, EventArgs e)
		{
			_pivotSelectedIndex = this.TorrentListPivot.SelectedIndex;

			NavigationService.Navigate(new Uri("/WebBrowser.xaml", UriKind.Relative));
		}

		private void SettingsMenuItem_Click(object sender, EventArgs e)
		{
			_pivotSelectedIndex = this.TorrentListPivot.SelectedIndex;
			NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
		}

		private void PauseAll_Click(object sender, EventArgs e)
		{
			// Trial users get a prompt instead, and only OK opens the marketplace page.
			if (AppSettings.IsTrial)
			{
				var result = MessageBox.Show("You are currently using the trial version of μView. If you would like to be able to add, pause all and resume all torrents please purchase μView by clicking OK.", "μVIEW", MessageBoxButton.OKCancel);
				if (result == MessageBoxResult.OK)
				{
					MarketplaceDetailTask market = new MarketplaceDetailTask();
					market.Show();
				}
			}
			else
			{
				App.TorrentSession.PauseAll();
			}
		}

		private void ResumeAll_Click(object sender, EventArgs e)
		{
			if (AppSettings.IsTrial)
			{
				var result = MessageBox.Show("You are currently using the trial version of μView. If you would like to be able to add, pause all and resume all torrents please purchase μView by clicking OK.", "μVIEW", MessageBoxButton.OKCancel);
				if (result == MessageBoxResult.OK)
				{
					MarketplaceDetailTask market = new MarketplaceDetailTask();
					market.Show();
				}
			}
			else
			{
				App.TorrentSession.ResumeAll();
			}
			
		}

		/// <summary>
		/// Opens the marketplace detail page directly, with no trial check.
		/// </summary>
		private void UpgradeMenuItem_Click(object sender, EventArgs e)
		{
			MarketplaceDetailTask market = new MarketplaceDetailTask();
			market.Show();
		}
	}
}
