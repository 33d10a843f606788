using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using UTorrentClient;
using System.Windows.Resources;
using Microsoft.Phone.Marketplace;
using System.Windows.Navigation;

namespace uView
{
  public partial class App : Application
  {
    /// <summary>
    /// Provides easy access to the root frame of the Phone Application.
    /// </summary>
    /// <returns>The root frame of the Phone Application.</returns>
    public PhoneApplicationFrame RootFrame { get; private set; }

    /// <summary>
    /// Constructor for the Application object.
    /// </summary>
    public App()
    {
      // Global handler for uncaught exceptions.
      UnhandledException += Application_UnhandledException;

      // Standard Silverlight initialization
      InitializeComponent();

      // Phone-specific initialization
      InitializePhoneApplication();
    }

    // Torrent session
    public static TorrentSession TorrentSession { get; set; }

    // Web browser
    public static WebBrowser WebBrowser { get; set; }

    // Reference to selected favorite
    public static Favorite SelectedFavorite { get; set; }

    // True iff we are in the process of removing torrent
    public static bool RemovingTorrent { get; set; }

    // Code to execute when the application is launching (eg, 
    // from Start) This code will not execute when the application 
    // is reactivated.
    private void Application_Launching(object sender, LaunchingEventArgs e)
    {
      // Start (or reestablish) app session
      StartSession();
    }

    // Code to execute when the application is activated (brought
    // to foreground) This code will not execute when the 
    // application is first launched.
    private void Application_Activated(object sender, ActivatedEventArgs e)
    {
      // Start (or reestablish) app session
      StartSession();
    }

    // Code to execute when the application is deactivated (sent
    // to background) This code will not execute when the 
    // application is closing.
    private void Application_Deactivated(object sender, DeactivatedEventArgs e)
    {
      // Release torrent session
      if(TorrentSession != null)
      {
        // The session is released here. On Activated, StartSession builds a new one.
        TorrentSession.Dispose();
        TorrentSession = null;
      }
    }

    // Code to execute when the application is closing (eg, user 
    // hit Back) This code will not execute when the application 
    // is deactivated.
    private void Application_Closing(object sender, ClosingEventArgs e)
    {
      // Release torrent session
      if(TorrentSession != null)
      {
        TorrentSession.Dispose();
        TorrentSession = null;
      }
    }

    // Code to execute if a navigation fails
    private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
    {
      if(System.Diagnostics.Debugger.IsAttached)
      {
        // A navigation has failed; break into the debugger
        System.Diagnostics.Debugger.Break();
      }
    }

    // Code to execute on Unhandled Exceptions
    private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
    {
      // Checking for user cancel exception on exit
      if(e.ExceptionObject is ExitException)
        return;

      // This shows for every exception except ExitException. e.Handled is never set, so the
      // runtime still treats the exception as unhandled.
      if(System.Diagnostics.Debugger.IsAttached)
      {
        // An unhandled exception has occurred; break into the debugger
        System.Diagnostics.Debugger.Break();
      }

      else
        MessageBox.Show("An unexpected error has occurred. The details are:\n\n" + e.ExceptionObject.ToString(), 
          "μVIEW", MessageBoxButton.OK);
    }

    #region Phone application initialization

    // Avoid double-initialization
    private bool phoneApplicationInitialized = false;

    // Do not add any additional code to this method
    private void InitializePhoneApplication()
    {
      if(phoneApplicationInitialized)
        return;

      // Create the frame but don't set it as RootVisual yet; this allows the splash
      // screen to remain active until the application is ready to render.
      RootFrame = new PhoneApplicationFrame();
      // RootVisual is assigned only after the first navigation, so the splash screen stays up
      // until a page is ready.
      RootFrame.Navigated += CompleteInitializePhoneApplication;

      // Handle navigation failures
      RootFrame.NavigationFailed += RootFrame_NavigationFailed;

      // Ensure we don't initialize again
      phoneApplicationInitialized = true;
    }

    // Do not add any additional code to this method
    private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
    {
      // Set the root visual to allow the application to render
      if(RootVisual != RootFrame)
        RootVisual = RootFrame;

      // Remove this handler since it is no longer needed
      RootFrame.Navigated -= CompleteInitializePhoneApplication;
    }

    private static string _resourcePath = string.Empty;

    public static string GetResourcePathForCurrentTheme()
    {
      // An empty path means not yet computed. It is computed once and then cached. A missing
      // resource gives null, which is not Black, so light images are used.
      if (_resourcePath.Length == 0)
      {
        // Base it on background theme, which we always know
        if ((Application.Current.Resources["PhoneBackgroundColor"] as System.Windows.Media.Color?) == System.Windows.Media.Colors.Black)
          _resourcePath = "/uView;component/images/dark/";
        else
          _resourcePath = "/uView;component/images/light/";
      }

      return _resourcePath;
    }

    #endregion

    /// <summary>
    /// Ensure we have a valid torrent session.
    /// </summary>
    public void StartSession()
    {
      // If session null, start it now
      if(TorrentSession == null)
      {
        // Deactivated and Closing set the session to null, so a fresh instance is created and
        // subscribed here.
        TorrentSession = new TorrentSession();
        // The logon below is skipped while connected or connecting, and until both host and port
        // are set. Because null was excluded, Port ?? 0 only satisfies the parameter type.
        TorrentSession.RequestCompleted += TorrentSession_RequestCompleted;
      }

      // If we're not connected or connecting, try logging on
      if (uView.App.TorrentSession.ConnectionStatus != ConnectionStatus.Connected &&
          uView.App.TorrentSession.ConnectionStatus != ConnectionStatus.Connecting &&
        !string.IsNullOrEmpty(AppSettings.Host) && AppSettings.Port != null)
        TorrentSession.Logon(AppSettings.Host, AppSettings.Port ?? 0, AppSettings.Username, AppSettings.Password);
    }

    /// <summary>
    /// Handle web request completion notification from torrent client.
    /// </summary>
    /// <param name="source">Source of event.</param>
    /// <param name="e">Event arguments.</param>
    private void TorrentSession_RequestCompleted(object source, TorrentSession.RequestCompletedEventArgs e)
    {
      // Make call on dispatcher thread
      Deployment.Current.Dispatcher.BeginInvoke(() =>
      {
        // e is captured, and the handler then runs on the UI thread, where it can show message
        // boxes.
        HandleRequestCompleted(e.IsSuccessful, e.Exception);
      });
    }

    /// <summary>
    /// Handle web request completion notification from torrent client
    /// as called by TorrentSession_RequestCompleted. Is executed on main
    /// thread.
    /// </summary>
    /// <param name="isSuccessful">
    /// True iff request was successful.
    /// </param>
    private void HandleRequestCompleted(bool isSuccessful, Exception ex)
    {
      // Have no valid torrent session, shouldn't be here..
      if (TorrentSession == null)
        return;

      // If we have successfully connected with our current settings, remember
      if(isSuccessful)
      {
        // Writing the flag saves storage, so it is written only when it changes, not after every
        // successful request.
        if(!AppSettings.HaveConnectedWithCurrentSettings)
          AppSettings.HaveConnectedWithCurrentSettings = true;
      }

      else if (uView.App.TorrentSession.ConnectionStatus == ConnectionStatus.InitialConnectionFailed)
      {
        // Only a fatal disconnect warns the user; other failures stay silent. If these settings
        // have worked before, only the network is blamed; otherwise the settings are also blamed.
        if (AppSettings.HaveConnectedWithCurrentSettings)
          MessageBox.Show("μView is currently unable to connect to your μTorrent. Please check that you can connect to the internet.",
            "μVIEW", MessageBoxButton.OK);
        else
          MessageBox.Show("μView is unable to connect to your μTorrent. Please check your settings and that you can connect to the internet.",
            "μVIEW", MessageBoxButton.OK);
      }
    }

  }
}
