using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using UTorrentClient;
using Microsoft.Phone.Shell;

namespace uView
{
  public partial class Settings : PhoneApplicationPage
  {
    /// <summary>
    /// Ctor - initialize
    /// </summary>
    public Settings()
    {
      InitializeComponent();

      HostTextBox.KeyUp += TextBox_KeyUp;
      PortTextBox.KeyUp += TextBox_KeyUp;
      // The port field also gets TextChanged, which rejects non-numeric input as it is typed.
      PortTextBox.TextChanged += new TextChangedEventHandler(PortTextBox_TextChanged);
      UsernameTextBox.KeyUp += TextBox_KeyUp;
      PasswordBox.KeyUp += TextBox_KeyUp;

      HostTextBox.GotFocus += TextBox_GotFocus;
      PortTextBox.GotFocus += TextBox_GotFocus;
      UsernameTextBox.GotFocus += TextBox_GotFocus;
      PasswordBox.GotFocus += TextBox_GotFocus;
    }

void PortTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Value holder for TryParse
      short i = 0;

        // If not null, ensure that only numbers were entered
      if(string.IsNullOrEmpty(PortTextBox.Text) || short.TryParse(PortTextBox.Text, out i))
      {
        // Empty text, or any text short.TryParse accepts, becomes the last good value. For
        // example, "-5" and " 80" pass, but "70000" fails because short tops out at 32767.
        _portString = PortTextBox.Text;
      }
      else
      {
        // If invalid, rewind cursor and port string
        PortTextBox.Text = _portString;
        // Restoring the text raises TextChanged again. The restored value passes the check, so
        // this does not loop.
        PortTextBox.SelectionStart = _portString.Length;
      }
    }

    // Port change string holder
    private string _portString = string.Empty;

    /// <summary>
    /// Reset settings page.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);
      // Settings are reloaded on every visit, so edits left by a cancelled visit are discarded.
      LoadSettings();

      // Set the data context of the form to the app settings
      if (DataContext == null)
        DataContext = App.TorrentSession;
    }

    /// <summary>
    /// Load and bind settings for page.
    /// </summary>
    void LoadSettings()
    {
      // Load and bind host value
      HostTextBox.Text = AppSettings.Host;

      // Load and bind port value
      PortTextBox.Text = AppSettings.Port.ToString();

      // Load username value
      UsernameTextBox.Text = AppSettings.Username;

      // Load password value
      PasswordBox.Password = AppSettings.Password;
    }

    /// <summary>
    /// Save settings.
    /// </summary>
    /// <returns>True iff settings changed.</returns>
    bool SaveSettings()
    {
        bool fChanged = false;

        // Trim schemas from host
        HostTextBox.Text = HostTextBox.Text.Replace("http://", string.Empty);
        // The schemes are removed wherever they appear in the text, not only at the start.
        HostTextBox.Text = HostTextBox.Text.Replace("https://", string.Empty);

        // Trim /gui from host
        if (HostTextBox.Text.EndsWith("/gui"))
            HostTextBox.Text = HostTextBox.Text.Remove(HostTextBox.Text.Length - 4);
        // "/gui" and "/gui/" are checked separately. For example, "myhost/gui/" fails the first
        // test and loses five characters here, leaving "myhost".
        if (HostTextBox.Text.EndsWith("/gui/"))
            HostTextBox.Text = HostTextBox.Text.Remove(HostTextBox.Text.Length - 5);

        // Save host
        if(AppSettings.Host != HostTextBox.Text)
        {
            // The setter also clears HaveConnectedWithCurrentSettings and saves.
            AppSettings.Host = HostTextBox.Text;
            fChanged = true;
        }

        // Value holder for TryParse
        short i = 0;

        // A failed parse leaves i at 0, so empty or invalid text is treated as 0, as is no port.
        short.TryParse(PortTextBox.Text, out i);
        // Save the port
        if((AppSettings.Port ?? 0) != i)
        {
          // Zero or negative is stored as null, meaning no port.
          if (i <= 0)
            AppSettings.Port = null;
          else 
            AppSettings.Port = i;
            // This runs for both branches; only the if/else is unbraced.
            fChanged = true;
        }

        // Save username
        if (AppSettings.Username != UsernameTextBox.Text)
        {
            AppSettings.Username = UsernameTextBox.Text;
            fChanged = true;
        }

        // Save password
        if (AppSettings.Password != PasswordBox.Password)
        {
            AppSettings.Password = PasswordBox.Password;
            fChanged = true;
        }

        return fChanged;
    }

    /// <summary>
    /// 'Confirm' button, save changes.
    /// </summary>
    void ConfirmButton_Click(object sender, EventArgs e)
    {
      // If changes were made, reconnect to server
      if(SaveSettings())
          App.TorrentSession.Logon(AppSettings.Host, AppSettings.Port ?? 0, AppSettings.Username, AppSettings.Password);

      // The session logs on again only when a value changed. A null port is passed as 0.
      NavigationService.GoBack();
    }

    /// <summary>
    /// App 'cancel' button - return to main page.
    /// </summary>
    void CancelAppButton_Click(object sender, EventArgs e)
    {
      NavigationService.GoBack();
    }

    /// <summary>
    /// TextBox 'key up' - handle return.
    /// </summary>
    void TextBox_KeyUp(object sender, KeyEventArgs e)
    {
      string name;

      // PasswordBox does not derive from TextBox, so its name needs a separate cast.
      if(sender is PasswordBox)
        name = ((PasswordBox)sender).Name;
      else
        name = ((TextBox)sender).Name;

      // Enter moves focus to the next field. After the password, focus moves to the page itself.
      if(e.Key == Key.Enter)
      {
        if(this.HostTextBox.Name == name)
          this.PortTextBox.Focus();

        else if(this.PortTextBox.Name == name)
          this.UsernameTextBox.Focus();

        else if(this.UsernameTextBox.Name == name)
          this.PasswordBox.Focus();

        else if(this.PasswordBox.Name == name)
          this.Focus();
      }
    }

    /// <summary>
    /// TextBox got focus - handle 'got focus' event.
    /// </summary>
    void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      // Selecting everything on focus lets typing replace the whole value.
      if(sender is PasswordBox)
           ((PasswordBox)sender).SelectAll();
      else
        ((TextBox)sender).SelectAll();
    }

  }
}
