/*
 * Shows the torrent found by the "hash" query value in App.TorrentSession.TorrentsAll and binds it
 * as the DataContext. Menu items pass start, force start, pause, stop and queue moves to that
 * torrent. Delete and label edits open other pages with the same hash. The content panel is
 * horizontal in landscape and vertical in portrait, and this is set on arrival and on each
 * orientation change. On returning after a confirmed removal, the Loaded handler navigates back
 * once more.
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
    public partial class TorrentDetailPage : PhoneApplicationPage
    {
        Torrent _torrent;
        // Constructor
        public TorrentDetailPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(TorrentDetailPage_Loaded);
            this.OrientationChanged += new EventHandler<OrientationChangedEventArgs>(TorrentDetailPage_OrientationChanged);
            LabelButton.Click += new RoutedEventHandler(LabelButton_Click);

            LabelEditImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(App.GetResourcePathForCurrentTheme() + "EditSmall.png", UriKind.Relative));
        }

        void TorrentDetailPage_Loaded(object sender, RoutedEventArgs e)
        {
            // RemoveTorrent sets this flag on confirm. Clearing it here means only this one page
            // backs out, not earlier pages as well.
            if (App.RemovingTorrent)
            {
                App.RemovingTorrent = false;
                NavigationService.GoBack();
            }

        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            string torrentHash = "";

            if (this.NavigationContext.QueryString.TryGetValue("hash", out torrentHash) == true)
            {
                _torrent = App.TorrentSession.TorrentsAll.FirstOrDefault(t => t.Hash == torrentHash);
                // If the torrent is no longer in the list, the page goes back when it can. The
                // DataContext is still set, to null.
                if (_torrent == null)
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }

                this.DataContext = _torrent;
            }

            SetOrientation();
        }

        void TorrentDetailPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            SetOrientation();


        }

        void SetOrientation()
        {
            // Landscape is a bit within LandscapeLeft and LandscapeRight, so this masked test
            // matches all landscape values.
            if ((this.Orientation & PageOrientation.Landscape) == PageOrientation.Landscape)
            {
                ContentPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            }
            else
            {
                ContentPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
            }
        }

        void StartMenuItem_Click(object sender, EventArgs e)
        {
            if (_torrent != null)
            {
                _torrent.Start();
            }
        }

        void ForceStartMenuItem_Click(object sender, EventArgs e)
        {
            if (_torrent != null)
            {
                _torrent.ForceStart();
            }
        }


        void PauseMenuItem_Click(object sender, EventArgs e)
        {
            if (_torrent != null)
            {
                _torrent.Pause();
            }
        }


        void StopMenuItem_Click(object sender, EventArgs e)
        {
            if (_torrent != null)
            {
                _torrent.Stop();
            }
        }


        void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            if (_torrent != null)
            {
                // Only the hash is passed; the removal page looks up the torrent again from the
                // session list.
                NavigationService.Navigate(new Uri("/RemoveTorrentPage.xaml?hash=" + _torrent.Hash, UriKind.Relative));
            }
        }


        void QueueUpMenuItem_Click(object sender, EventArgs e)
        {
            if (_torrent != null)
            {
                _torrent.QueueUp();
            }
        }


        void QueueDownMenuItem_Click(object sender, EventArgs e)
        {
            if (_torrent != null)
            {
                _torrent.QueueDown();
            }
        }

        void EditLabelMenuItem_Click(object sender, EventArgs e)
        {
            if (_torrent != null)
            {
                this.NavigationService.Navigate(new Uri("/EditLabelPage.xaml?hash=" + _torrent.Hash, UriKind.Relative));
            }
        }

        /// <summary>
        /// The inline label button and the Edit Label menu item open the same page with the same
        /// hash.
        /// </summary>
        void LabelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_torrent != null)
            {
                this.NavigationService.Navigate(new Uri("/EditLabelPage.xaml?hash=" + _torrent.Hash, UriKind.Relative));
            }
        }


        void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            var c = sender as Canvas;

            // Only a name wider than its canvas triggers the second text copy and the timed values
            // below.
            if (TorrentNameText.ActualWidth > c.Width)
            {
                // Example: a 600-wide name on a 400-wide canvas gives a center of 200, so the
                // copy's left margin is 200. The target is -(600 + 200) = -800 and the duration is
                // 600 / 100 = 6 seconds.
                double canvasCenter = c.Width / 2;
                TorrentNameText2.Margin = new Thickness(canvasCenter, -8, 0, 0);
                TorrentNameText2.Visibility = Visibility.Visible;
                da.To = -(TorrentNameText.ActualWidth + canvasCenter);

                da.Duration = new Duration(TimeSpan.FromSeconds(TorrentNameText.ActualWidth / 100));
                sb.Begin();
            }
        }

    }

}
