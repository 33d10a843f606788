/*
 * Hosts an in-app web browser that also watches each http or https navigation for torrent files.
 * Each Navigating event starts a second request for the same address, sending cookies built from
 * the saved favorites. If that response has the torrent content type, the link is handed to
 * App.TorrentSession, with the favorite's cookies for that host, and a short popup animation
 * confirms it. The page registers itself as App.WebBrowser so the favorites page can set Url
 * before returning. It also counts navigations so the hardware back key can walk the browser
 * history before leaving the page.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using UTorrentClient;
using System.Net;
using System.Text.RegularExpressions;

namespace uView
{
    public partial class WebBrowser : PhoneApplicationPage
    {
        /// <summary>
        /// Number of Navigated events since the page last loaded; the back-key handler uses it to
        /// tell whether the browser has a page to go back to.
        /// </summary>
        private int _historyPageCount;

        /// <summary>
        /// Built once per load from the favorites and shared by every probe request, so all probes
        /// send the favorites' cookies.
        /// </summary>
        private CookieContainer _cookies;


        #region Constructor and Initialization Methods

        public WebBrowser()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(WebBrowser_Loaded);

            webBrowser.Navigating += new EventHandler<NavigatingEventArgs>(webBrowser_Navigating);
            webBrowser.Navigated += new EventHandler<System.Windows.Navigation.NavigationEventArgs>(webBrowser_Navigated);

            AddressTextBox.KeyUp += new KeyEventHandler(AddressTextBox_KeyUp);
            AddressTextBox.GotFocus += new RoutedEventHandler(AddressTextBox_GotFocus);
            LayoutRoot.SizeChanged += new SizeChangedEventHandler(LayoutRoot_SizeChanged);
            TorrentAddedStoryboard.Completed += new EventHandler(TorrentAddedStoryboard_Completed);

            // Registering here lets the favorites page set Url on this instance before navigating
            // back.
            App.WebBrowser = this;
        }

        private void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null)
            {
                this.DataContext = App.TorrentSession;
            }
            _cookies = CreateFavoritesCookies();

            ChangeLayout();

            _historyPageCount = 0;

            // An address set through Url wins; otherwise the first favorite marked as home page is
            // opened, and with neither the browser stays blank.
            if (!string.IsNullOrEmpty(Url))
            {
                AddressTextBox.Text = Url;
                NavigateToWebPage(Url);
            }
            else
            {
                Favorite homePage = (from f in AppSettings.Favorites where f.IsHomePage == true select f).FirstOrDefault();

                if (homePage != null)
                {
                    AddressTextBox.Text = homePage.Url;

                    NavigateToWebPage(homePage.Url);
                }
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Set from outside before the page loads and updated after each completed navigation, so
        /// it holds the address last shown.
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }
        private string _url = string.Empty;

        #endregion


        #region Methods

        protected override void OnOrientationChanged(Microsoft.Phone.Controls.OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            ChangeLayout();
        }

        private void ChangeLayout()
        {
            // Any open torrent popup is closed whenever the layout is recomputed.
            TorrentAddedPopup.Height = 0.0;
            TorrentAddedPopup.IsOpen = false;

            // PageOrientation values are flags, so both landscape directions contain the Landscape
            // bit; in landscape the title and application bar are hidden to give the browser more
            // room.
            if ((Orientation & PageOrientation.Landscape) == PageOrientation.Landscape)
            {
                TitlePanel.Visibility = Visibility.Collapsed;

                this.ApplicationBar.IsVisible = false;
            }
            else
            {
                TitlePanel.Visibility = Visibility.Visible;

                this.ApplicationBar.IsVisible = true;
            }
        }

        private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the confirmation box as wide as the page after rotation or resizing.
            TorrentAddedBox.Width = LayoutRoot.ActualWidth;
        }

        private void AddressTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                NavigateToWebPage(AddressTextBox.Text);
            }
        }

        private void AddressTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            AddressTextBox.SelectAll();
        }

        private void NavigateToWebPage(string url)
        {
            if (!url.StartsWith("http"))
            {
                if (!url.StartsWith("//"))
                {
                    url = string.Concat("http://", url);
                }
                else
                {
                    url = string.Concat("http:", url);
                }
            }

            try
            {
                Uri uri = new Uri(url, UriKind.Absolute);

                webBrowser.Navigate(uri);
            }
            catch (Exception)
            {
                MessageBox.Show("The address you have entered is not valid.");
            }
        }

        private void webBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            // Only http and https links can be probed; others, such as mail or script links, are
            // left to the browser.
            if (e.Uri.Scheme != Uri.UriSchemeHttp && e.Uri.Scheme != Uri.UriSchemeHttps)
                return;

            // The bar is cleared either by Navigated or by the probe callback when the response is
            // not a torrent.
            ProgressBar.IsIndeterminate = true;

            // The probe fetches the same address independently of the browser, so each page is
            // requested twice; only its response headers are inspected.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(e.Uri);

            request.CookieContainer = _cookies;

            request.BeginGetResponse(new AsyncCallback(CheckForTorrent_AsyncCallback), request);
        }

        private void webBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            ProgressBar.IsIndeterminate = false;

            // Each completed navigation, including one started by the back key, adds one here.
            _historyPageCount++;

            Url = e.Uri.AbsoluteUri;

            AddressTextBox.Text = e.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Runs on a background thread, so every change to the page is passed to the Dispatcher.
        /// Any failure, such as a network error or an error status, is swallowed, and the progress
        /// bar is then cleared only by Navigated.
        /// </summary>
        private void CheckForTorrent_AsyncCallback(IAsyncResult r)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)r.AsyncState;

                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(r);

                // Only the headers are needed, so the response is closed before the body is read;
                // the content type is taken first, as a closed response gives none.
                string contentType = response.ContentType;
                response.Close();

                // Only an exact match counts; a content type with extra parameters after the media
                // type is not treated as a torrent.
                if (contentType == "application/x-bittorrent")
                {
                    Dispatcher.BeginInvoke(() => { AddTorrent(request.RequestUri); });
                }
                else
                {
                    Dispatcher.BeginInvoke(() => { ProgressBar.IsIndeterminate = false; });
                }
            }
            catch (Exception) { }
        }

        private void AddTorrent(Uri torrentUri)
        {
            ProgressBar.IsIndeterminate = false;

            // In the trial, no torrent is added; the user is offered the Marketplace page instead.
            if (AppSettings.IsTrial)
            {
                MessageBoxResult result = MessageBox.Show("You are currently using the trial version of μView. If you would like to be able to add, pause all and resume all torrents please purchase μView by clicking OK.", "μVIEW", MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();

                    marketplaceDetailTask.Show();
                }
            }
            else
            {
                if (App.TorrentSession.ConnectionStatus == ConnectionStatus.Connected)
                {
                    string cookies = string.Empty;

                    // Cookies saved with a favorite for the torrent's host are passed along, so
                    // the torrent service can make the download with the same cookies.
                    if (IsCookies(torrentUri, out cookies))
                    {
                        App.TorrentSession.StartNewTorrent(torrentUri, cookies);
                    }
                    else
                    {
                        App.TorrentSession.StartNewTorrent(torrentUri);
                    }

                    ShowTorrentAddedPopup();
                }
                else
                {
                    MessageBox.Show("μView is unable to add the torrent at this time, as it is currently not connected to your μTorrent. Please try again after you are connected.", "μVIEW", MessageBoxButton.OK);
                }
            }
        }

        private bool IsCookies(Uri torrentUri, out string cookies)
        {
            cookies = string.Empty;

            string torrentHost = torrentUri.Host;

            Favorite favorite = (from f in AppSettings.Favorites where f.Host == torrentHost && !string.IsNullOrEmpty(f.Cookies) select f).FirstOrDefault();

            if (favorite != null)
            {
                cookies = favorite.Cookies;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each favorite's cookie string is first applied as a whole header for its host, then
        /// split into name=value pairs that are added one by one. For "a=1;b=2" this adds (a, 1)
        /// and (b, 2). A pair like "t=x=y" splits into three parts and is not added separately.
        /// </summary>
        private CookieContainer CreateFavoritesCookies()
        {
            CookieContainer container = new CookieContainer();

            foreach (var favorite in AppSettings.Favorites)
            {
                if (!string.IsNullOrEmpty(favorite.Cookies))
                {
                    container.SetCookies(new Uri("http://" + favorite.Host), favorite.Cookies);

                    string[] cookies = favorite.Cookies.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var cookie in cookies)
                    {
                        string[] parts = cookie.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

                        if (parts.Length == 2)
                        {
                            container.Add(new Uri("http://" + favorite.Host), new Cookie(parts[0], parts[1]));
                        }
                    }
                }
            }

            return container;
        }

        #region Menu Event Handlers

        private void AddFavouriteAppButton_Click(object sender, EventArgs e)
        {
            string url = "/EditFavoritePage.xaml?isNew=true&name={0}&url={1}";

            // Both values are escaped so that characters like & or = in the title or address
            // cannot break the query string; a null Source becomes an empty string through
            // Convert.ToString.
            string uri = string.Format(url, Uri.EscapeDataString(GetTitle()), Uri.EscapeDataString(Convert.ToString(webBrowser.Source)));

            this.NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }

        private string GetTitle()
        {
            // Reads the markup currently loaded and takes the text of the first title element;
            // without a match the title is empty. Because "." does not match line breaks, a title
            // that spans lines is not found.
            string markup = webBrowser.SaveToString();

            Match match = Regex.Match(markup, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase);

            string title = string.Empty;

            if (match.Success)
            {
                title = match.Groups[1].Value;

            }

            return title;
        }

        private void FavoritesAppButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/FavoritesListPage.xaml", UriKind.Relative));
        }

        private void AddFavoriteMenuItem_Click(object sender, EventArgs e)
        {
            string url = "/EditFavoritePage.xaml?isNew=true&name={0}&url={1}";

            this.NavigationService.Navigate(new Uri(string.Format(url, Uri.EscapeDataString(GetTitle()), Uri.EscapeDataString(Convert.ToString(webBrowser.Source))), UriKind.Relative));
        }

        private void FavoritesMenuItem_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/FavoritesListPage.xaml", UriKind.Relative));
        }

        private void CancelAppButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }

        #endregion 

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // More than one navigation means the browser has an earlier page, so going back is
            // done in page script and the page's own back navigation is cancelled.
            if (_historyPageCount > 1)
            {
                try
                {
                    webBrowser.InvokeScript("eval", "history.go(-1);");

                    e.Cancel = true;

                    // Two are subtracted because the script's navigation raises Navigated, which
                    // adds one back: a count of 3 drops to 1 and then returns to 2. If the script
                    // call throws, Cancel stays unset and the page goes back as usual.
                    _historyPageCount -= 2;
                }
                catch { }
            }
        }

        private void ShowTorrentAddedPopup()
        {
            // A storyboard still running from an earlier torrent is stopped so the animation
            // restarts from its beginning.
            if (TorrentAddedStoryboard.GetCurrentState() != System.Windows.Media.Animation.ClockState.Stopped)
            {
                TorrentAddedStoryboard.Stop();
            }

            TorrentAddedPopup.IsOpen = true;

            TorrentAddedStoryboard.Begin();
        }

        private void TorrentAddedStoryboard_Completed(object sender, EventArgs e)
        {
            // The popup stays open only while the storyboard runs.
            TorrentAddedPopup.IsOpen = false;
        }

        #endregion 
    }
}
