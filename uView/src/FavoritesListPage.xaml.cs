/*
 * Lists the saved favorites sorted by name and works in two modes, switched from the application
 * bar. In browse mode, tapping a favorite passes its address to the shared browser page through
 * App.WebBrowser and goes back to that page. In edit mode, the tap opens the edit page for that
 * favorite's Id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace uView
{
    public partial class FavoritesListPage : PhoneApplicationPage
    {
        /// <summary>
        /// True while the page is in edit mode; the selection handler reads it, and the edit and
        /// cancel buttons flip it.
        /// </summary>
        private bool _isEdit;

        #region Constructor

        public FavoritesListPage()
        {
            InitializeComponent();

            this.FavoritesListBox.SelectionChanged += new SelectionChangedEventHandler(FavoritesListBox_SelectionChanged);
        }

        private void FavoritesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.FavoritesListBox.SelectedIndex == -1)
            {
                return;
            }

            Favorite selectedItem = ((Favorite)this.FavoritesListBox.SelectedItem);

            // Clearing the selection lets the same item be tapped again; it raises
            // SelectionChanged once more with index -1, which the guard above ignores.
            this.FavoritesListBox.SelectedIndex = -1;

            if (_isEdit)
            {
                this.NavigationService.Navigate(new Uri("/EditFavoritePage.xaml?Id=" + selectedItem.Id.ToString(), UriKind.Relative));
            }
            else
            {
                if (App.WebBrowser != null)
                {
                    // The browser page navigates to Url in its Loaded handler, so setting it here
                    // before going back picks the page it will show.
                    App.WebBrowser.Url = selectedItem.Url;
                }
                this.NavigationService.GoBack();
            }
        }

        #endregion 

        #region Methods
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The list is rebound on every arrival so that favorites added or changed on the edit
            // page show up, still ordered by Name.
            this.FavoritesListBox.ItemsSource = (from f in AppSettings.Favorites orderby f.Name select f);

            if (this.DataContext == null)
            {
                this.DataContext = App.TorrentSession;
            }
        }

        private void EditAppButton_Click(object sender, EventArgs e)
        {
            if (_isEdit)
            {
                PageTitle.Text = "favorites";
                _isEdit = false;
            }
            else
            {
                PageTitle.Text = "edit favorites";
                _isEdit = true;
            }
        }

        /// <summary>
        /// Cancel first leaves edit mode; only a press outside edit mode leaves the page.
        /// </summary>
        private void CancelAppButton_Click(object sender, EventArgs e)
        {
            if (_isEdit)
            {
                PageTitle.Text = "favorites";
                _isEdit = false;
            }
            else
            {
                NavigationService.GoBack();
            }
        }
        #endregion
    }
}
