/*
 * Drives the detail, remove, label, browser, favorites and upgrade pages by navigating the app's
 * root frame and tapping named buttons. Each test then checks the effect on the web interface's
 * rows or on AppSettings. Server rows are read as arrays: field 0 is the hash, 1 the status flags,
 * 2 the name and 17 the queue position. A small HttpListener site serves HTML pages and a torrent
 * file that needs a cookie, so favorites and torrent adding can be checked from the browser
 * through to the server.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using UTorrentClient;
using UTorrentClient.Tests;
using Xunit;
using static UTorrentClient.TorrentStatus;

namespace uView.Tests
{
    /// <summary>
    /// The other screens, each driven through its own page in the stand-in frame.
    /// </summary>
    public class PagesTests
    {
        /// <summary>
        /// Reads the flags from the server's own row, so a check sees what the server stored and
        /// not the app's copy.
        /// </summary>
        private static TorrentStatus Status(Phone phone, string hash)
        {
            return (TorrentStatus)(long)phone.Web.Server.Rows.Single(r => (string)r[0] == hash)[1];
        }

        private static TorrentDetailPage OpenDetail(Phone phone, string hash)
        {
            // Waits for all four torrents first, so the torrent named in the hash query is already
            // in the session's lists.
            phone.WaitForList(4);
            Phone.Run(() => phone.App.RootFrame.Navigate(new Uri("/TorrentDetailPage.xaml?hash=" + hash, UriKind.Relative)));
            return phone.Page<TorrentDetailPage>();
        }

        [Fact]
        public void DetailMenuActionsReachTheServerAndLandscapeTurnsThePanel()
        {
            using (var phone = new Phone())
            {
                // DDD starts out stopped and unfinished. Start adds Started and Queued, force
                // start drops Queued, pause adds Paused, and stop leaves only Checked and Loaded.
                var page = OpenDetail(phone, "DDD");
                phone.Tap("StartMenuItem");
                phone.WaitFor(() => Status(phone, "DDD") == (Checked | Loaded | Started | Queued));
                phone.Tap("ForceStartMenuItem");
                phone.WaitFor(() => Status(phone, "DDD") == (Checked | Loaded | Started));
                phone.Tap("PauseMenuItem");
                phone.WaitFor(() => Status(phone, "DDD") == (Checked | Loaded | Started | Paused));
                phone.Tap("StopMenuItem");
                phone.WaitFor(() => Status(phone, "DDD") == (Checked | Loaded));
                // Row 3 is DDD, whose queue field moves from 3 to 2 and back to 3.
                phone.Tap("QueueUpMenuItem");
                phone.WaitFor(() => (long)phone.Web.Server.Rows[3][17] == 2);
                phone.Tap("QueueDownMenuItem");
                phone.WaitFor(() => (long)phone.Web.Server.Rows[3][17] == 3);

                // Landscape lays the panel out horizontally, and portrait lays it out vertically.
                Phone.Run(() => page.Rotate(PageOrientation.LandscapeLeft));
                Assert.Equal(Orientation.Horizontal, page.ContentPanel.Orientation);
                Phone.Run(() => page.Rotate(PageOrientation.PortraitUp));
                Assert.Equal(Orientation.Vertical, page.ContentPanel.Orientation);

                phone.Tap("LabelButton");
                Assert.Equal("DDD", phone.Page<EditLabelPage>().NavigationContext.QueryString["hash"]);

                // With no torrent the label actions do nothing.
                Phone.Run(() => phone.App.RootFrame.Navigate(new Uri("/TorrentDetailPage.xaml", UriKind.Relative)));
                var empty = phone.Page<TorrentDetailPage>();
                phone.Tap("LabelButton");
                phone.Tap("EditLabelMenuItem");
                // The same page instance is still showing, so neither tap navigated.
                Assert.Same(empty, phone.Page<TorrentDetailPage>());
            }
        }

        [Fact]
        public void ConfirmedRemovalWithDataClosesTheDetailPage()
        {
            using (var phone = new Phone())
            {
                // Removing AAA with its files closes the detail page and drops the server to three
                // torrents. The list catches up on a later update.
                OpenDetail(phone, "AAA");
                phone.Tap("DeleteMenuItem");
                var remove = phone.Page<RemoveTorrent>();
                Phone.Run(() => remove.RemoveFilesCheckBox.IsChecked = true);
                phone.Tap("ConfirmAppButton");
                phone.Page<TorrentListPage>();
                phone.WaitForList(3);
                Assert.Equal(3, phone.Web.Server.Count);
            }
        }

        [Fact]
        public void LabelPageListsLabelsOnceSortedAndSetsTheOneTapped()
        {
            using (var phone = new Phone())
            {
                OpenDetail(phone, "DDD");
                phone.Tap("EditLabelMenuItem");
                var page = phone.Page<EditLabelPage>();
                // The empty label shared by CCC and DDD appears once, and the labels come sorted.
                // Selecting one copies it into the text box and clears the selection.
                Assert.Equal(new[] { "", "Linux ISOs", "os" }, page.LabelListBox.ItemsSource.Cast<string>());
                Phone.Run(() => page.LabelListBox.SelectedIndex = 1);
                Assert.Equal(new object[] { "Linux ISOs", -1 }, new object[] { page.LabelTextBox.Text, page.LabelListBox.SelectedIndex });
                phone.Tap("ConfirmAppButton");
                phone.Page<TorrentDetailPage>();
                // Confirming gives DDD the label, so the "Linux ISOs" list grows from AAA alone to
                // two torrents.
                phone.WaitFor(() => App.TorrentSession.TorrentLists.Single(l => l.Name == "Linux ISOs").Count == 2);
            }
        }

        /// <summary>
        /// Two pages and a torrent that is served only with the cookie sid=42.
        /// </summary>
        private static HttpListener Site(int port)
        {
            var site = new HttpListener();
            site.Prefixes.Add("http://127.0.0.1:" + port + "/");
            site.Start();
            Task.Run(() =>
            {
                while (site.IsListening)
                {
                    var c = site.GetContext();
                    // A page's title is its path plus " page & co", so "/home" is titled "home
                    // page & co".
                    byte[] body = Encoding.ASCII.GetBytes("<html><head><title>" + c.Request.Url.AbsolutePath.Trim('/') + " page & co</title></head></html>");
                    c.Response.ContentType = "text/html";
                    if (c.Request.Url.AbsolutePath == "/file.torrent")
                    {
                        // The Cookie header must be exactly "sid=42", and anything else gets a 403
                        // with an empty body. The allowed body is a bencoded torrent named
                        // test.iso.
                        bool allowed = c.Request.Headers["Cookie"] == "sid=42";
                        c.Response.StatusCode = allowed ? 200 : 403;
                        c.Response.ContentType = "application/x-bittorrent";
                        body = allowed ? Encoding.ASCII.GetBytes("d4:infod6:lengthi5000e4:name8:test.isoee") : new byte[0];
                    }
                    c.Response.OutputStream.Write(body);
                    c.Response.Close();
                }
            });
            return site;
        }

        /// <summary>
        /// Local favorites, the first the home page, and the browser opened from the list.
        /// </summary>
        private static WebBrowser OpenBrowser(Phone phone, string site)
        {
            Phone.Run(() =>
            {
                // Replaces every favorite: Zeta is the home page, and Alpha carries the cookie
                // sid=42. Add-new then opens the browser, and the wait holds until it shows the
                // home page.
                AppSettings.Favorites.Clear();
                AppSettings.Favorites.Add(new Favorite { Name = "Zeta", Url = site + "home", IsHomePage = true });
                AppSettings.Favorites.Add(new Favorite { Name = "Alpha", Url = site + "second", Cookies = "sid=42" });
            });
            phone.WaitForList(4);
            phone.Tap("AddNewAppButton");
            var page = phone.Page<WebBrowser>();
            phone.WaitFor(() => page.webBrowser.Source == new Uri(site + "home"));
            return page;
        }

        private static void Go(Phone phone, WebBrowser page, string address)
        {
            Phone.Run(() =>
            {
                page.AddressTextBox.Text = address;
                page.AddressTextBox.PressKey(Key.Enter);
            });
        }

        [Fact]
        public void BrowserOpensAddressesWalksBackAndAddsFavoritesWithTheTitle()
        {
            int port = TestServer.FreePort();
            string site = "http://127.0.0.1:" + port + "/";
            using (var web = Site(port))
            using (var phone = new Phone())
            {
                var page = OpenBrowser(phone, site);
                // A mailto address is sent first, then an address without a scheme. The address
                // box must end on the http form of the second page.
                Phone.Run(() => page.webBrowser.Navigate(new Uri("mailto:someone@example.com")));
                Go(phone, page, "127.0.0.1:" + port + "/second");
                phone.WaitFor(() => page.AddressTextBox.Text == site + "second");
                // Back walks the browser's own history and keeps the same page.
                Phone.Run(() => phone.App.RootFrame.PressBackKey());
                phone.WaitFor(() => page.AddressTextBox.Text == site + "home");
                Assert.Same(page, phone.Page<WebBrowser>());

                // The new favorite takes its name from the page title and its URL from the current
                // address. Enter in the name box moves to the URL box with its text selected.
                // Checking home page moves the mark off Zeta, leaving only one home page.
                phone.Tap("AddFavouriteAppButton");
                var edit = phone.Page<EditFavorite>();
                Assert.Equal(new[] { "new favorite", "home page & co", site + "home" }, new[] { edit.PageTitle.Text, edit.NameText.Text, edit.UrlText.Text });
                Phone.Run(() =>
                {
                    edit.NameText.PressKey(Key.Enter);
                    Assert.Equal(edit.UrlText.Text.Length, edit.UrlText.SelectionLength);
                    edit.HomePageCheckBox.IsChecked = true;
                });
                phone.Tap("ConfirmAppButton");
                phone.Page<WebBrowser>();
                Assert.Equal(new[] { "home page & co" }, AppSettings.Favorites.Where(f => f.IsHomePage).Select(f => f.Name));

                // The favorites list, sorted; a tap opens the favorite in the browser.
                phone.Tap("FavoritesAppButton");
                var list = phone.Page<FavoritesListPage>();
                // Alpha's URL is the second page, so the address box ending there shows that the
                // tap opened it.
                Assert.Equal(new[] { "Alpha", "home page & co", "Zeta" }, list.FavoritesListBox.ItemsSource.Cast<Favorite>().Select(f => f.Name));
                Phone.Run(() => list.FavoritesListBox.SelectedIndex = 0);
                phone.WaitFor(() => page.AddressTextBox.Text == site + "second");

                // Edit mode opens the edit page: a rename, then a delete.
                phone.Tap("FavoritesAppButton");
                phone.Tap("EditAppButton");
                // Index 2 is Zeta, which is renamed Omega and still sorts last. Index 0 then opens
                // Alpha's edit page, and its delete button removes Alpha.
                Phone.Run(() => phone.Page<FavoritesListPage>().FavoritesListBox.SelectedIndex = 2);
                Phone.Run(() => phone.Page<EditFavorite>().NameText.Text = "Omega");
                phone.Tap("ConfirmAppButton");
                Assert.Equal("Omega", phone.Page<FavoritesListPage>().FavoritesListBox.ItemsSource.Cast<Favorite>().Last().Name);
                Phone.Run(() => phone.Page<FavoritesListPage>().FavoritesListBox.SelectedIndex = 0);
                phone.Tap("DeleteAppButton");
                Assert.Equal(new[] { "home page & co", "Omega" }, phone.Page<FavoritesListPage>().FavoritesListBox.ItemsSource.Cast<Favorite>().Select(f => f.Name));
            }
        }

        [Fact]
        public void BrowserAddsATorrentLinkOnlyWhenPaidWithTheFavoritesCookies()
        {
            int port = TestServer.FreePort();
            string site = "http://127.0.0.1:" + port + "/";
            using (var web = Site(port))
            using (var phone = new Phone())
            {
                var page = OpenBrowser(phone, site);
                // In the trial, the download is stopped with the trial notice and the store offer,
                // and the server keeps four torrents.
                Go(phone, page, site + "file.torrent");
                phone.WaitFor(() => phone.Shown.Contains("[Marketplace]"));
                Assert.Contains("trial version of μView", phone.Shown);
                Assert.Equal(4, phone.Web.Server.Count);

                // Once the app is paid, the torrent is fetched with the favorite's cookie, which
                // the site requires, and added as row 4 named test.iso. A popup opens and later
                // closes by itself.
                Phone.SetTrial(false);
                Go(phone, page, site + "file.torrent");
                phone.WaitForList(5);
                Assert.True(page.TorrentAddedPopup.IsOpen);
                Assert.Equal("test.iso", phone.Web.Server.Rows[4][2]);
                phone.WaitFor(() => !page.TorrentAddedPopup.IsOpen);
            }
        }

        [Fact]
        public void UpgradeOffersTheStoreWhileTrial()
        {
            using (var phone = new Phone())
            {
                // In the trial, the page offers buy and cancel, and buy opens the store and
                // returns to the list. Once the app is paid, opening the page goes straight back
                // to the list.
                Phone.Run(() => phone.App.RootFrame.Navigate(new Uri("/Upgrade.xaml", UriKind.Relative)));
                var page = phone.Page<Upgrade>();
                Assert.Equal(new object[] { "buy", "cancel" }, new[] { page.BuyButton.Content, page.CancelButton.Content });
                phone.Tap("BuyButton");
                Assert.Contains("[Marketplace]", phone.Shown);
                phone.Page<TorrentListPage>();

                Phone.SetTrial(false);
                Phone.Run(() => phone.App.RootFrame.Navigate(new Uri("/Upgrade.xaml", UriKind.Relative)));
                phone.Page<TorrentListPage>();
            }
        }
    }
}
