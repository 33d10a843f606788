/*
 * Lets the user change a torrent's label. OnNavigatedTo finds the torrent by the "hash" query
 * value, binds it, and lists the existing labels of all session torrents. Tapping a listed label
 * copies it into the text box, and confirm sends the text through Torrent.SetLabel before going
 * back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using UTorrentClient;

namespace uView
{
	public partial class EditLabelPage : PhoneApplicationPage
	{
		private Torrent _torrent = null;

		public EditLabelPage()
		{
			InitializeComponent();
			LabelListBox.SelectionChanged += new SelectionChangedEventHandler(LabelListBox_SelectionChanged);
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			string hash = "";
			if (NavigationContext.QueryString.TryGetValue("hash", out hash))
			{
				// Matches the hash exactly among all session torrents, and FirstOrDefault gives
				// null when none matches.
				this._torrent = App.TorrentSession.TorrentsAll.FirstOrDefault(t => t.Hash == hash);
				if (this._torrent == null)
					NavigationService.Navigate(new Uri("/TorrentListPage.xaml", UriKind.Relative));
				DataContext = this._torrent;

			}

			// Sorts and then removes duplicates, and Distinct keeps first-occurrence order, so
			// labels "b", "a", "b" become "a", "b".
			LabelListBox.ItemsSource = App.TorrentSession.TorrentsAll.OrderBy(t => t.DisplayLabel).Select(t => t.DisplayLabel).Distinct();

		}

		private void LabelListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.LabelListBox.SelectedIndex == -1)
				return;

			string label = (string)this.LabelListBox.SelectedItem;

			// Clearing the selection lets the same label be tapped again. The reset raises
			// SelectionChanged once more, and the -1 check above ends that call early.
			this.LabelListBox.SelectedIndex = -1;

			this.LabelTextBox.Text = label;

		}

		private void ConfirmAppButton_Click(object sender, EventArgs e)
		{
			// The text box content is passed as typed, including an empty string.
			this._torrent.SetLabel(LabelTextBox.Text);
			NavigationService.GoBack();
		}

		private void CancelAppButton_Click(object sender, EventArgs e)
		{
			NavigationService.GoBack();
		}
	}
}
