/*
 * Drives the phone app on its dispatcher against a local test web server. All console output of
 * the test run goes into one shared synchronized buffer, and each Phone remembers how long that
 * buffer was when it was created, so Shown returns only what was written since then. The
 * constructor stores the settings and launches the app. WaitFor polls a condition on the
 * dispatcher, and Dispose raises closing before stopping the server. SetTrial and Restart clear
 * cached static fields through reflection, so the next Phone reads the new licence state or
 * storage folder.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using UTorrentClient.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace uView.Tests
{
    /// <summary>
    /// The app launched as the launcher does it, with the web interface stand-in beside it.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        private static readonly StringWriter Output = new StringWriter();
        private static readonly TextWriter Writer = TextWriter.Synchronized(Output);
        private readonly int _outputStart;

        public readonly TestServer Web = new TestServer(logon: false);
        public App App;

        [ModuleInitializer]
        internal static void Initialize()
        {
            // Each run gets a storage folder under the temp path, made distinct by a GUID without
            // dashes.
            string folder = Path.Combine(Path.GetTempPath(), "uView.Tests." + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", folder);
            Console.SetOut(Writer);
        }

        /// <summary>
        /// Saves the settings (null host: unconfigured), sets the licence and launches the app.
        /// </summary>
        public Phone(string host = "127.0.0.1", string password = "secret", bool trial = true)
        {
            // The buffer length is read under the writer's lock, the same lock Shown takes, so
            // Shown skips everything written before this Phone existed.
            lock (Writer) _outputStart = Output.ToString().Length;
            Run(() =>
            {
                AppSettings.Host = host;
                // A null host also leaves the port null, so the app starts unconfigured. Otherwise
                // the app points at this instance's test server.
                AppSettings.Port = host == null ? null : (short?)Web.Port;
                AppSettings.Username = "admin";
                AppSettings.Password = password;
                SetTrial(trial);
                App = new App();
                PhoneApplicationService.Current.RaiseLaunching();
                App.RootFrame.Navigate(new Uri("/TorrentListPage.xaml", UriKind.Relative));
            });
        }

        public static void SetTrial(bool trial)
        {
            LicenseInformation.SetTrialForTests(trial);
            // Clearing the cached field means the next read of the trial state is not answered
            // from a value cached by an earlier test.
            typeof(AppSettings).GetField("_cachedIsTrial", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Starts over as a new run of the app would, with its storage in the folder.
        /// </summary>
        public static void Restart(string folder)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            Environment.SetEnvironmentVariable("PHONE_ISOLATED_STORAGE", folder);
            // The settings object is cleared first, so that ApplicationSettings on the next line
            // is built again for the folder just set.
            typeof(IsolatedStorageSettings).GetField("_applicationSettings", flags).SetValue(null, null);
            typeof(AppSettings).GetField("isolatedStore", flags).SetValue(null, IsolatedStorageSettings.ApplicationSettings);
            typeof(AppSettings).GetField("_favorites", flags).SetValue(null, null);
        }

        public static T Run<T>(Func<T> work)
        {
            return Deployment.Current.Dispatcher.Invoke(work);
        }

        public static void Run(Action work)
        {
            Deployment.Current.Dispatcher.Invoke(work);
        }

        /// <summary>
        /// Waits for a page of the type to be shown.
        /// </summary>
        public T Page<T>() where T : PhoneApplicationPage
        {
            WaitFor(() => App.RootFrame.Content is T);
            return (T)Run(() => App.RootFrame.Content);
        }

        public string Shown
        {
            get { lock (Writer) return Output.ToString().Substring(_outputStart); }
        }

        /// <summary>
        /// Taps a named button or application bar item of the page shown.
        /// </summary>
        public void Tap(string name)
        {
            Run(() =>
            {
                object item = ((PhoneApplicationPage)App.RootFrame.Content).FindName(name);
                // The method is looked up on the item's runtime type, so buttons and application
                // bar items need no common base, only a PerformClick method.
                item.GetType().GetMethod("PerformClick").Invoke(item, null);
            });
        }

        public void WaitFor(Func<bool> condition)
        {
            // The condition is polled every 100 ms for up to 60 seconds. On timeout the assertion
            // fails and reports this Phone's output.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!Run(condition))
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out; shown:\n" + Shown);
                Thread.Sleep(100);
                Run(() =>
                {
                    // While connected, each poll asks the session to refresh its lists, so
                    // list-based conditions can become true between checks.
                    if (App.TorrentSession != null && App.TorrentSession.ConnectionStatus == UTorrentClient.ConnectionStatus.Connected)
                        App.TorrentSession.UpdateLists();
                });
            }
        }

        public void WaitForList(int count)
        {
            WaitFor(() => App.TorrentSession.TorrentsAll.Count == count);
        }

        public void Dispose()
        {
            Run(() => PhoneApplicationService.Current.RaiseClosing());
            Web.Dispose();
        }
    }
}
