// Stand-in: the launcher that does the phone's part. It creates the App, raises Launching,
// navigates to the first page that the app's manifest names, runs the UI thread until Enter or the
// end of input, then raises Closing. What the app shows goes to standard output.
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            var dispatcher = Deployment.Current.Dispatcher;
            var app = dispatcher.Invoke(() => new uView.App());
            dispatcher.Invoke(() => PhoneApplicationService.Current.RaiseLaunching());

            using (var stream = typeof(uView.App).Assembly.GetManifestResourceStream("WMAppManifest.xml"))
            {
                string page = XDocument.Load(stream).Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
                dispatcher.Invoke(() => app.RootFrame.Navigate(new Uri("/" + page, UriKind.Relative)));
            }

            Console.ReadLine();
            dispatcher.Invoke(() => PhoneApplicationService.Current.RaiseClosing());
        }
    }
}
