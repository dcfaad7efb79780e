/*
 * Code-behind for the upload page. It sends the upload init message only on the first arrival, not
 * when the user comes back to the page. Its buttons share or copy the uploaded link held by the
 * upload view model.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Timelapse2.ViewModel;
using Microsoft.Phone.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Messages;

namespace Timelapse2
{
	public partial class UploadVideoToAzure : TimelapsePage
	{
		public UploadVideoToAzure()
		{
			InitializeComponent();
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			// The flag is set after the first send, so returning from the share task or another
			// page doesn't start the upload again.
			if (!this.IsUserBackingIntoApp)
			{
				Messenger.Default.Send(new UploadToAzureInitMessage());
				this.IsUserBackingIntoApp = true;
			}
		}

		private void ShareLink_Click(object sender, RoutedEventArgs e)
		{
			var task = new ShareLinkTask();
			// The size is shown with up to two decimals, so 3.456 gives "3.46Mb".
			task.Title = string.Format("My timelapse ({0:##.##}Mb)", ViewModelLocator.UploadVideoToAzureStatic.Project.ExportedGifSize);
			task.LinkUri = ViewModelLocator.UploadVideoToAzureStatic.UploadedUri;
			task.Message = "Check out this timelapse I've created.";
			
			task.Show();
		}

		private void CopyLink_Click(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(ViewModelLocator.UploadVideoToAzureStatic.UploadedUri.ToString());
			(sender as Button).Content = "copied";
		}		
	}
}
