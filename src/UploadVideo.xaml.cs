/*
 * Code-behind for a page: the constructor loads its XAML components, and the one event handler
 * opens the marketplace page through a shared utility.
 */
using System.Windows;
using System.Windows.Controls;
using Timelapse2.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Messages;
using System.IO.IsolatedStorage;
using Timelapse2.ViewModel;

namespace Timelapse2
{
    public partial class UploadVideo
    {
        // Constructor
        public UploadVideo()
        {
            InitializeComponent();
        }

        private void GetFullVersion(object sender, RoutedEventArgs e)
        {
            Utilities.ShowMarketplacePage();
        }
    }
}
