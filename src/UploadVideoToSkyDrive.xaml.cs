/*
 * Code-behind for the upload page: it reports page entry and sign-in results to the view model by
 * message. Its share and copy buttons read the uploaded link directly from the static view model
 * instance.
 */
namespace Timelapse2
{
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Live;
    using Microsoft.Live.Controls;
    using Microsoft.Phone.Tasks;
    using GalaSoft.MvvmLight.Messaging;
    using Timelapse2.Messages;
    using Timelapse2.ViewModel;

    public partial class UploadVideoToSkyDrive : TimelapsePage
    {
        public UploadVideoToSkyDrive()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The init message puts the view model back into its intro state, so it is sent only
            // while the inherited flag is false.
            if (IsUserBackingIntoApp == false)
            {
                Messenger.Default.Send(new UploadInitMessage());
                IsUserBackingIntoApp = true;
            }
        }

        private void btnSignin_SessionChanged(object sender, LiveConnectSessionChangedEventArgs e)
        {
            // First, check if user has just signed out
            if (e.Session == null && e.Error == null)
            {
                return;
            }

            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                return;
            }

            if (e.Status == LiveConnectSessionStatus.Connected)
            {
                // Only a connected status forwards the session; the view model stores it and moves
                // to the details step.
                Messenger.Default.Send(new UploadAuthenticatedMessage(e.Session));
            }
        }

        private void ShareLink_Click(object sender, RoutedEventArgs e)
        {
            var shareLinkTask = new ShareLinkTask();
            // The ##.## format drops zeros that carry no meaning, so a size of 3.456 shows as 3.46
            // and 0.5 shows as .5.
            shareLinkTask.Title = string.Format("My timelapse ({0:##.##}Mb)", ViewModelLocator.UploadVideoToSkyDriveStatic.Project.ExportedGifSize);
            shareLinkTask.LinkUri = ViewModelLocator.UploadVideoToSkyDriveStatic.UploadedUri;
            shareLinkTask.Message = "Check out this timelapse I've created.";
            shareLinkTask.Show();
        }

        private void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(ViewModelLocator.UploadVideoToSkyDriveStatic.UploadedUri.ToString());
            (sender as Button).Content = "copied";
        }
    }
}
