/*
 * Page for exporting a project's photos. Each arrival on the page broadcasts a RefreshExportPage
 * message, which ExportViewModel handles by resetting its export state. The upgrade button opens
 * the store's detail page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;

namespace Timelapse2
{
    public partial class Export : TimelapsePage
    {
        public Export()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // This is sent on every arrival, back navigation included, so the outcome of an
            // earlier export is cleared each time the page appears.
            Messenger.Default.Send(new RefreshExportPage());
        }

        private void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            var marketPlaceDetailTask = new MarketplaceDetailTask();
            marketPlaceDetailTask.Show();
        }
    }

    public class RefreshExportPage :MessageBase
    {}
}
