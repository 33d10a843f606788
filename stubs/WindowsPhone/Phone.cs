// Stand-in: the Windows Phone pages, navigation frame, application bar, application service, web
// browser control, store tasks and licence, as the app calls them. Navigation runs after the
// current handler, on the UI thread, as on the phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, object content)
        {
            Uri = uri;
            Content = content;
        }

        public Uri Uri { get; private set; }
        public object Content { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }
    }
}

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation
    {
        None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        internal Uri Source;

        public Microsoft.Phone.Shell.IApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (OrientationChanged != null)
                OrientationChanged(this, e);
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
                BackKeyPress(this, e);
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }

        /// <summary>
        /// Not of the phone's API: turns the phone.
        /// </summary>
        public void Rotate(PageOrientation orientation)
        {
            Orientation = orientation;
            OnOrientationChanged(new OrientationChangedEventArgs(orientation));
        }
    }

    /// <summary>
    /// Builds each page from its XAML path (x:Class), keeps the pages gone through, and shows an
    /// earlier page again on going back.
    /// </summary>
    public class PhoneApplicationFrame : FrameworkElement
    {
        private readonly List<PhoneApplicationPage> _pages = new List<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public object Content
        {
            get { return _pages.LastOrDefault(); }
        }

        public bool CanGoBack
        {
            get { return _pages.Count > 1; }
        }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                PhoneApplicationPage page;
                string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
                try
                {
                    var assembly = Application.Current.GetType().Assembly;
                    var type = XamlLoader.ClassOf(Application.ReadResource(assembly, parts[0].TrimStart('/')), assembly);
                    page = (PhoneApplicationPage)Activator.CreateInstance(type);
                }
                catch (Exception ex)
                {
                    if (NavigationFailed != null)
                        NavigationFailed(this, new NavigationFailedEventArgs(source, ex));
                    throw;
                }

                var query = new Dictionary<string, string>();
                foreach (string pair in (parts.Length > 1 ? parts[1] : string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty;
                }
                page.Source = source;
                page.NavigationContext = new NavigationContext(query);
                page.NavigationService = new NavigationService(this);
                _pages.Add(page);
                Show(page);
            });
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (!CanGoBack)
                    throw new InvalidOperationException("No entry to go back to");
                _pages.RemoveAt(_pages.Count - 1);
                Show(_pages.Last());
            });
        }

        private void Show(PhoneApplicationPage page)
        {
            Console.WriteLine("[Frame] " + page.Source);
            var e = new NavigationEventArgs(page.Source, page);
            page.RaiseNavigatedTo(e);
            page.RaiseLoaded();
            if (Navigated != null)
                Navigated(this, e);
        }

        /// <summary>
        /// Not of the phone's API: the phone's back key. The page may cancel it; else the frame
        /// goes back, or on the first page the app would close.
        /// </summary>
        public void PressBackKey()
        {
            var e = new CancelEventArgs();
            ((PhoneApplicationPage)Content).RaiseBackKeyPress(e);
            if (e.Cancel)
                return;
            if (CanGoBack)
                GoBack();
            else
                Console.WriteLine("[Frame] back key on the first page: the app closes");
        }
    }

    [ContentProperty("Items")]
    public class Pivot : Selector
    {
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    /// <summary>
    /// Loads documents over HTTP and keeps its own history; it shows text documents only and runs
    /// no script but history.go(-1).
    /// </summary>
    public class WebBrowser : Control
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly List<Uri> _history = new List<Uri>();
        private string _markup = string.Empty;
        private int _loads;

        /// <summary>
        /// Source can only be read here, so a page must call Navigate; on the phone, Source is also
        /// settable and setting it starts a navigation.
        /// </summary>
        public Uri Source { get; private set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;

        public void Navigate(Uri uri)
        {
            Load(uri, true);
        }

        private void Load(Uri uri, bool addToHistory)
        {
            int load = ++_loads;
            // A handler that sets Cancel on these arguments does not stop the load here, since
            // nothing reads them back; on the phone, setting Cancel in Navigating cancels the
            // navigation.
            if (Navigating != null)
                Navigating(this, new NavigatingEventArgs(uri));
            Task.Run(async () =>
            {
                string markup;
                try
                {
                    var response = await Client.GetAsync(uri);
                    var type = response.Content.Headers.ContentType;
                    if (type == null || !type.MediaType.StartsWith("text/"))
                    {
                        Console.WriteLine("[WebBrowser] {0} is no page to show", uri);
                        return;
                    }
                    markup = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[WebBrowser] {0}: {1}", uri, ex.Message);
                    return;
                }
                Dispatcher.BeginInvoke(() =>
                {
                    // A load that a later one has superseded is dropped, as the phone's browser does.
                    if (load != _loads)
                        return;
                    Source = uri;
                    _markup = markup;
                    if (addToHistory)
                        _history.Add(uri);
                    if (Navigated != null)
                        Navigated(this, new NavigationEventArgs(uri, null));
                });
            });
        }

        public string SaveToString()
        {
            return _markup;
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            if (scriptName == "eval" && args.Length == 1 && args[0] == "history.go(-1);" && _history.Count > 1)
            {
                _history.RemoveAt(_history.Count - 1);
                Load(_history.Last(), false);
                return null;
            }
            throw new InvalidOperationException("The stand-in browser cannot run " + scriptName + " " + string.Join(" ", args));
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        // Not of the phone's API: what the phone does to the app, for the launcher and tests.
        public void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        public void RaiseActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs()); }
        public void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
        public void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }

        public event EventHandler Click;

        /// <summary>
        /// Not of the phone's API: a tap on the item.
        /// </summary>
        public void PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        public void Show()
        {
            Console.WriteLine("[Marketplace] the store page of this app opened");
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>
    /// Answers trial (not paid); only a test's own call may set it otherwise.
    /// </summary>
    public class LicenseInformation
    {
        private static bool _isTrial = true;

        public bool IsTrial()
        {
            return _isTrial;
        }

        /// <summary>
        /// Not of the phone's API: for tests only.
        /// </summary>
        public static void SetTrialForTests(bool isTrial)
        {
            _isTrial = isTrial;
        }
    }
}
