/*
 * Page that talks to the rest of the app only through the default messenger: it sends a refresh
 * message on each arrival and a clean-up message on each departure.
 */
namespace Timelapse2
{
    using System.Windows;
    using System.Windows.Controls;
    using Timelapse2.Helpers;
    using Timelapse2.Messages;

    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Phone.Controls;

    public partial class ExportPhotos : TimelapsePage
    {
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Sent after the base call on every arrival, including returns to this page from
            // elsewhere.
            Messenger.Default.Send(new RefreshExportPageMessage());
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            Messenger.Default.Send(new CleanUpExportPageMessage());
        }

        public ExportPhotos()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Opens the marketplace page through the shared helper.
        /// </summary>
        private void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            Utilities.ShowMarketplacePage();
        }
    }
}
