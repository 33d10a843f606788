/*
 * Edits an existing saved favorite or creates a new one, then writes the favorites list back
 * through AppSettings. The favorite is looked up once by the "Id" query value and the result is
 * cached. When no favorite matches, the fields are prefilled from the "name" and "url" query
 * values instead. Confirm either changes the found object in place or appends a new one, then
 * saves and navigates back. Pressing Enter moves focus from the name box to the URL box, then the
 * cookies box, then the checkbox, and focusing a box selects its text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using UTorrentClient;

namespace uView
{
    public partial class EditFavorite : PhoneApplicationPage
    {
        Favorite _favorite;
        /// <summary>
        /// Records that the lookup in Favorite has already run, so a null _favorite also stands for
        /// "not found" and the query string and list are searched only once per page instance.
        /// </summary>
        bool _isFavoriteSet = false;

        string QueryName
        {
            get
            {
                String value = string.Empty;
                // TryGetValue sets value to null when the key is absent, so the empty-string start
                // value is overwritten and callers can receive null.
                this.NavigationContext.QueryString.TryGetValue("name", out value);
                return value;
            }
        }

        string URL
        {
            get
            {
                String value = string.Empty;
                this.NavigationContext.QueryString.TryGetValue("url", out value);
                return value;
            }
        }

        private Favorite Favorite
        {
            get
            {
                // After the first call this returns the cached result, even when it is null.
                if (_isFavoriteSet)
                    return _favorite;

                String favId = string.Empty;

                if (this.NavigationContext.QueryString.TryGetValue("Id", out favId))
                {
                    // new Guid throws FormatException if the "Id" value is not in a GUID format.
                    var id = new Guid(favId);

                    // FirstOrDefault gives null when no favorite has this id, so a stale id makes
                    // the page behave as "new favorite".
                    _favorite = AppSettings.Favorites.FirstOrDefault(f => f.Id == id);
                }

                _isFavoriteSet = true;
                return _favorite;
            }
        }

        // Constructor
        public EditFavorite()
        {
            InitializeComponent();
            this.NameText.KeyUp += new KeyEventHandler(TextBox_KeyUp);
            this.UrlText.KeyUp += new KeyEventHandler(TextBox_KeyUp);
            this.CookiesText.KeyUp += new KeyEventHandler(TextBox_KeyUp);

            this.NameText.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
            this.UrlText.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
            this.CookiesText.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The first read of Favorite runs the lookup; every later read in this page returns
            // the same object or null.
            if (this.Favorite == null)
            {
                this.NameText.Text = this.QueryName;
                this.UrlText.Text = this.URL;
                this.PageTitle.Text = "new favorite";
                this.HomePageCheckBox.IsChecked = false;
                this.CookiesText.Text = string.Empty;
            }
            else
            {
                this.NameText.Text = this.Favorite.Name;
                this.UrlText.Text = this.Favorite.Url;
                this.HomePageCheckBox.IsChecked = this.Favorite.IsHomePage;
                this.CookiesText.Text = this.Favorite.Cookies;
            }

            // The DataContext is assigned only the first time, so returning to this page keeps the
            // same session binding.
            if (this.DataContext == null)
            {
                this.DataContext = App.TorrentSession;
            }
        }

        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            // Only one favorite may be the home page, so every flag is cleared before the edited
            // or new favorite gets it. For example, if B is the home page and A is saved with the
            // box ticked, B ends up false and A true.
            if (this.HomePageCheckBox.IsChecked.Value == true)
            {
                foreach (var favorite in AppSettings.Favorites)
                {
                    favorite.IsHomePage = false;
                }
            }

            if (this.Favorite == null)
            {
                var newFav = new Favorite { Name = this.NameText.Text, Url = this.UrlText.Text, IsHomePage = this.HomePageCheckBox.IsChecked.Value, Cookies = this.CookiesText.Text };
                AppSettings.Favorites.Add(newFav);
            }
            else
            {
                this.Favorite.Name = this.NameText.Text;
                this.Favorite.Url = this.UrlText.Text;
                this.Favorite.IsHomePage = this.HomePageCheckBox.IsChecked.Value;
                this.Favorite.Cookies = this.CookiesText.Text;
            }

            // Saving after both branches also persists in-place edits, because those change the
            // object already held in AppSettings.Favorites.
            AppSettings.Save();

            this.NavigationService.GoBack();
        }

        private void CancelAppButton_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // When no favorite matched, nothing is removed or saved and the page just goes back.
            if (this.Favorite != null)
            {
                AppSettings.Favorites.Remove(this.Favorite);
                AppSettings.Save();
            }
            this.NavigationService.GoBack();
        }

        #region Text Box functionality
        void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            string senderName;
            // The handler is shared by several controls, so the sender's Name is read by casting
            // to PasswordBox or TextBox. A sender of any other type would throw
            // InvalidCastException.
            if (sender is System.Windows.Controls.PasswordBox)
            {
                senderName = ((System.Windows.Controls.PasswordBox)sender).Name;
            }
            else
            {
                senderName = ((System.Windows.Controls.TextBox)sender).Name;
            }
            // If they clicked the Enter key:
            if (e.Key == Key.Enter)
            {
                // If the Name Box fired the KeyUp event, then go to the Url Box:
                if (NameText.Name == senderName)
                {
                    // Senders are matched by control Name, and Enter on the last box moves focus
                    // to the checkbox.
                    UrlText.Focus();
                }
                    // If the Url Box fired the KeyUp event, then go to the Cookies Box:
                else if (UrlText.Name == senderName)
                {
                    CookiesText.Focus();
                }
                else if (CookiesText.Name == senderName)
                {
                    HomePageCheckBox.Focus();
                }
            }
        }

        /// <summary>
        /// Selecting all text on focus lets new typing replace a whole prefilled value.
        /// </summary>
        void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.PasswordBox)
            {
                ((System.Windows.Controls.PasswordBox)sender).SelectAll();
            }
            else
            {
                ((System.Windows.Controls.TextBox)sender).SelectAll();
            }
        }
        #endregion
    }

}
