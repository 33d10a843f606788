/*
 * Confirms the removal of the torrent given by the "hash" query value, optionally together with
 * its files, and uses App.RemovingTorrent to tell the previous page that a removal was confirmed.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;

namespace uView
{
    public partial class RemoveTorrent : PhoneApplicationPage
    {
        UTorrentClient.Torrent _torrent;

        // Constructor
        public RemoveTorrent()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string torrentHash = "";

            if (this.NavigationContext.QueryString.TryGetValue("hash", out torrentHash) == true)
            {
                _torrent = App.TorrentSession.TorrentsAll.FirstOrDefault(t => t.Hash == torrentHash);

                this.DataContext = _torrent;
            }

            // The flag is cleared on arrival so that only a confirm on this visit sets it.
            App.RemovingTorrent = false;
        }

        void ConfirmButton_Click(object sender, EventArgs e)
        {
            if (_torrent != null)
            {
                // When the hash matched no torrent, nothing is removed, but the flag is still set
                // so the detail page also backs out.
                _torrent.Remove(this.RemoveFilesCheckBox.IsChecked.Value);
            }
            App.RemovingTorrent = true;
            this.NavigationService.GoBack();
        }

        void CancelAppButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }
    }

}
