/*
 * Shows an upgrade offer page. Buy opens the Marketplace detail task and then goes back, and
 * Cancel goes back straight away. A user who is not on a trial is sent on to the torrent list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using UTorrentClient;

namespace uView
{
    public partial class Upgrade : PhoneApplicationPage
    {
        // Constructor
        public Upgrade()
        {
            InitializeComponent();
            this.BuyButton.Click += new RoutedEventHandler(BuyButton_Click);
            this.CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Execution continues after this Navigate call, so the DataContext is still assigned
            // below when the user is not on a trial.
            if (AppSettings.IsTrial == false)
            {
                this.NavigationService.Navigate(new Uri("/TorrentListPage.xaml", UriKind.Relative));
            }

            if (this.DataContext == null)
            {
                this.DataContext = App.TorrentSession;
            }
        }

        void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            // With no ContentIdentifier set, MarketplaceDetailTask shows the current app's
            // Marketplace page.
            var market = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
            market.Show();
            // The page navigates back right after the task is shown, so returning to the app does
            // not land on this offer again.
            this.NavigationService.GoBack();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }
    }

}
