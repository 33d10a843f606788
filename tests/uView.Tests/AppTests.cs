/*
 * Drives the whole app through the Phone helper. Each test opens a phone against a web interface
 * holding the four torrents, then waits for lists or shown text and taps app buttons by name. The
 * session lives in App.TorrentSession: it is dropped on deactivation and built again on
 * activation, so tests read it afresh after these events. Phone.Restart reloads AppSettings from a
 * given folder, and Phone.SetTrial switches the trial state that gates the paid actions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using UTorrentClient;
using uView.Converters;
using Xunit;

namespace uView.Tests
{
    /// <summary>
    /// Start, torrent list and settings, through the pages in the stand-in frame.
    /// </summary>
    public class AppTests
    {
        /// <summary>
        /// The first text appears when the first logon with the saved settings fails. The second
        /// appears when a session that had connected later loses the server.
        /// </summary>
        private const string Unreachable = "μView is unable to connect to your μTorrent. Please check your settings";
        private const string Offline = "μView is currently unable to connect to your μTorrent. Please check that you can connect";

        /// <summary>
        /// Lists come as "all", then the three status lists, then one list for each non-empty
        /// label. Deactivation must clear App.TorrentSession, and activation must log on again
        /// without raising a message box.
        /// </summary>
        [Fact]
        public void LaunchLogsOnWithSavedSettingsAndLifetimeEventsFollow()
        {
            using (var phone = new Phone())
            {
                phone.WaitForList(4);
                phone.WaitFor(() => AppSettings.HaveConnectedWithCurrentSettings);
                Assert.Equal(new[] { "all", "downloading", "seeding", "finished", "Linux ISOs", "os" },
                    Phone.Run(() => App.TorrentSession.TorrentLists.Select(l => l.Name).ToArray()));

                Phone.Run(() => Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseDeactivated());
                Assert.Null(App.TorrentSession);
                Phone.Run(() => Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseActivated());
                phone.WaitForList(4);
                Assert.DoesNotContain("[MessageBox]", phone.Shown);
            }
        }

        [Fact]
        public void AFailedLogonShowsTheMessageThatFits()
        {
            using (var phone = new Phone(password: "wrong"))
            {
                // A wrong password leaves the session in InitialConnectionFailed and shows the
                // unreachable text.
                phone.WaitFor(() => phone.Shown.Contains(Unreachable));
                Assert.Equal(ConnectionStatus.InitialConnectionFailed, App.TorrentSession.ConnectionStatus);
            }

            using (var phone = new Phone())
            {
                // Once a logon has succeeded with these settings, losing the server and
                // reactivating shows the offline text instead.
                phone.WaitFor(() => AppSettings.HaveConnectedWithCurrentSettings);
                // A new session, so no poll of the old one that fails late can change its state.
                phone.Web.Server.Dispose();
                Phone.Run(() => Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseDeactivated());
                Phone.Run(() => Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseActivated());
                phone.WaitFor(() => phone.Shown.Contains(Offline));
            }
        }

        [Fact]
        public void TorrentListWelcomesSelectsAndKeepsTrialActionsBehindTheStore()
        {
            // With no saved host, the app greets the user instead of trying to log on.
            using (var phone = new Phone(host: null))
            {
                phone.WaitFor(() => phone.Shown.Contains("Welcome to μView"));
            }

            using (var phone = new Phone())
            {
                phone.WaitForList(4);
                var page = phone.Page<TorrentListPage>();
                // The runtime hooks the handler from the item template of each pivot item.
                Phone.Run(() =>
                {
                    // BBB is the only seeding torrent, so index 0 is BBB. The handler opens BBB's
                    // detail page and then resets the selection to -1.
                    var list = new ListBox { ItemsSource = App.TorrentSession.TorrentsSeeding };
                    list.SelectionChanged += (s, e) => typeof(TorrentListPage).GetMethod("TorrentListBox_SelectionChanged",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(page, new[] { s, e });
                    list.SelectedIndex = 0;
                    Assert.Equal(-1, list.SelectedIndex);
                });
                Assert.Equal("BBB", phone.Page<TorrentDetailPage>().NavigationContext.QueryString["hash"]);

                Phone.Run(() => phone.App.RootFrame.GoBack());
                // In the trial, pause-all shows the trial notice and the store offer and changes
                // nothing on the server, so row 0 keeps status 201.
                phone.Tap("PauseAll");
                Assert.Contains("trial version of μView", phone.Shown);
                Assert.Contains("[Marketplace]", phone.Shown);
                Assert.Equal(201L, (long)phone.Web.Server.Rows[0][1]);
            }
        }

        [Fact]
        public void SettingsTrimTheHostRefuseLettersInThePortAndLogOnAgain()
        {
            using (var phone = new Phone(host: "localhost"))
            {
                phone.WaitFor(() => phone.Shown.Contains(Unreachable));
                phone.Tap("SettingsAppButton");
                var page = phone.Page<Settings>();
                Phone.Run(() =>
                {
                    page.HostTextBox.Text = "http://127.0.0.1/gui/";
                    page.PortTextBox.Text = phone.Web.Port.ToString();
                    // The appended letter is undone, so only the digits are left.
                    page.PortTextBox.Text += "x";
                    page.HostTextBox.PressKey(Key.Enter);
                });
                Assert.Equal(phone.Web.Port.ToString(), page.PortTextBox.Text);
                Assert.Equal(page.PortTextBox.Text.Length, page.PortTextBox.SelectionLength);

                // Confirming returns to the list and logs on with the new settings.
                phone.Tap("ConfirmAppButton");
                phone.Page<TorrentListPage>();
                Assert.Equal("127.0.0.1", AppSettings.Host);
                phone.WaitForList(4);
            }
        }

        [Fact]
        public void SettingsAndFavoritesPersistAcrossRuns()
        {
            // Each run gets a new folder, so the first Restart finds no saved settings and loads
            // the default favorites, one of which is the home page.
            string folder = Path.Combine(Path.GetTempPath(), "uView.Tests." + Guid.NewGuid().ToString("N"));
            Phone.Run(() =>
            {
                Phone.Restart(folder);
                Assert.Equal("Clearbits", AppSettings.Favorites.Single(f => f.IsHomePage).Name);
                var favorites = AppSettings.Favorites.Select(f => f.Id + f.Name + f.Url).ToList();
                AppSettings.Host = "myhost";
                AppSettings.Port = 8080;

                Phone.Restart(folder);
                Assert.Equal(favorites, AppSettings.Favorites.Select(f => f.Id + f.Name + f.Url));
                // No logon has succeeded with the saved host and port, so the flag reads false.
                // The port reads back as a nullable short.
                Assert.Equal(new object[] { "myhost", (short?)8080, false }, new object[] { AppSettings.Host, AppSettings.Port, AppSettings.HaveConnectedWithCurrentSettings });

                // A list set after a read is the one read back, in this run and the next.
                AppSettings.Favorites = new System.Collections.ObjectModel.ObservableCollection<Favorite> { new Favorite { Name = "Only" } };
                Assert.Equal("Only", AppSettings.Favorites.Single().Name);
                Phone.Restart(folder);
                Assert.Equal("Only", AppSettings.Favorites.Single().Name);
            });
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(folder, "settings.json")));
            // The saved JSON records each value's type, and the port is stored as System.Int16.
            Assert.StartsWith("System.Int16", (string)saved["Port"]["type"]);
        }

        [Fact]
        public void ConvertersFollowTheStatus()
        {
            var title = new ConnectionStatusToTitleConverter();
            // The title prefix follows the trial state, and the suffix follows the connection
            // status.
            Phone.SetTrial(true);
            Assert.Equal("μVIEW TRIAL - connected", title.Convert(ConnectionStatus.Connected, null, null, CultureInfo.InvariantCulture));
            Phone.SetTrial(false);
            Assert.Equal("μVIEW - unable to connect", title.Convert(ConnectionStatus.InitialConnectionFailed, null, null, CultureInfo.InvariantCulture));
            Assert.Equal("μVIEW - DISCONNECTED", title.Convert(ConnectionStatus.TemporarilyDisconnected, null, null, CultureInfo.InvariantCulture));

            var image = new StatusToImageConverter();
            // Forced downloading and forced seeding use the plain Download and Upload images. A
            // value outside the enum gives an empty string.
            Assert.EndsWith("/images/light/Download.png", (string)image.Convert(DisplayTorrentStatus.DownloadingForced, null, null, null));
            Assert.EndsWith("/QueuedUpload.png", (string)image.Convert(DisplayTorrentStatus.QueuedSeed, null, null, null));
            Assert.EndsWith("/Upload.png", (string)image.Convert(DisplayTorrentStatus.SeedingForced, null, null, null));
            Assert.Equal(string.Empty, image.Convert((DisplayTorrentStatus)99, null, null, null));

            var synopsis = new TorrentToSynopsisConverter();
            Func<string, string> row = json => (string)synopsis.Convert(new Torrent((Newtonsoft.Json.JavaScriptArray)Newtonsoft.Json.JavaScriptConvert.DeserializeObject(json), null), null, null, null);
            // The parts shown depend on the row. A downloading row with an ETA shows the ETA, the
            // download rate and the seeds from fields 14 and 15 as 3(4). A complete row with
            // upload shows the ratio, the upload rate and the peers. The ratio counts per mille,
            // so 1500 reads "1.50". A row without either rate shows its size, as done/total while
            // unfinished.
            Assert.Equal("ETA: 1m 0s  DL: 1024b/s  Seeds: 3(4)", row("[\"A\", 65, \"n\", 1000, 500, 0, 0, 0, 0, 1024, 60, \"\", 1, 2, 3, 4, 0, 1, 500]"));
            Assert.Equal("Ratio: 1.50  UL: 2Kb/s  Peers: 1(2)", row("[\"A\", 1, \"n\", 1000, 1000, 0, 0, 1500, 2048, 0, -1, \"\", 1, 2, 3, 4, 0, 1, 0]"));
            Assert.Equal("Size: 500b/1000b  Seeds: 3(4)", row("[\"A\", 32, \"n\", 1000, 500, 0, 0, 0, 0, 0, -1, \"\", 1, 2, 3, 4, 0, 1, 500]"));
            Assert.Equal("Ratio: 0.50  Size: 1000b", row("[\"A\", 0, \"n\", 1000, 1000, 0, 0, 500, 0, 0, -1, \"\", 1, 2, 3, 4, 0, 1, 0]"));
            Assert.Equal(string.Empty, synopsis.Convert(null, null, null, null));
        }
    }
}
