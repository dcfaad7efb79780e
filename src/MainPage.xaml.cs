/*
 * Code-behind for the project list page. On each visit it clears the list selection, picks the
 * tile animation target and broadcasts a refresh. Taps and app bar clicks become messenger
 * messages, such as selecting a project or going to a page, instead of navigating directly. On
 * load it shows a rate-the-app prompt when App.ShowReviewUpsell is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Timelapse2.Messages;
using Timelapse2.Model;
using Timelapse2.ViewModel;
using Telerik.Windows.Controls;
using Timelapse2.Helpers;

namespace Timelapse2
{
	public partial class MainPage : TimelapsePage
    {
        // Constructor
		public MainPage()
        {
			this.ShowTray = false;
            InitializeComponent();
        }

		protected override void OnOrientationChanged(OrientationChangedEventArgs e)
		{
			base.OnOrientationChanged(e);
			// Visual state names are the first four lowercase letters of the orientation, so
			// LandscapeLeft gives "land" and PortraitUp gives "port".
			VisualStateManager.GoToState(this, e.Orientation.ToString().ToLower().Substring(0, 4), true);
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

            // Clearing the selection lets the same project be picked again after coming back,
            // because tapping an item that is already selected raises no SelectionChanged.
            this.Projects.SelectedIndex = -1;
			
			// With no projects the whole page is animated; otherwise only the list is.
			if (ViewModelLocator.MainStatic.IsProjectListEmpty)
			{
				this.SetValue(RadTileAnimation.ContainerToAnimateProperty, this);
			}
			else
			{
				this.SetValue(RadTileAnimation.ContainerToAnimateProperty, this.Projects);
			}

			Messenger.Default.Send(new RefreshPageStateMessage());
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Clearing the selection on arrival raises this event with no added items, and that
			// case is skipped.
			if (e.AddedItems.Count > 0)
			{
				Messenger.Default.Send(new SelectProjectMessage((Project)e.AddedItems[0]));
			}
		}

		private void appbar_create_Click(object sender, EventArgs e)
		{
			NewProject();
		}

		void NewProject()
		{
			// RecordStatic.Project is cleared so that the record page opens with no project set.
			ViewModelLocator.RecordStatic.Project = null;
			Messenger.Default.Send(new GoToPageMessage("/Record.xaml"));
		}

		private void Settings_Click(object sender, EventArgs e)
		{
			Messenger.Default.Send(new GoToPageMessage("/Settings.xaml"));
		}

		private void Tips_Click(object sender, EventArgs e)
		{
			Messenger.Default.Send(new GoToPageMessage("/Tips.xaml"));
		}

		private void About_Click(object sender, EventArgs e)
		{
			Messenger.Default.Send(new GoToPageMessage("/About.xaml"));
		}

		private void PageLoaded(object sender, RoutedEventArgs e)
		{
			var app = (App)Application.Current;
			if (app.ShowReviewUpsell)
			{
				// The flag is cleared before the prompt, so later loads of this page don't show it
				// again.
				app.ShowReviewUpsell = false;
				if (MessageBox.Show("Please take a few seconds to rate this app in Marketplace.", "If you like this app...", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
				{
					var marketplaceReviewTask = new MarketplaceReviewTask();
					marketplaceReviewTask.Show();
				}
			}
		}

		private void Feedback_Click(object sender, EventArgs e)
		{
			new EmailComposeTask { To = "feedback@timelapse-maker.example", Subject = "Timelapse " + Utilities.GetAppVersion() + " - Feedback" }.Show();
		}
	}

	/// <summary>
	/// Sent on every visit to the main page, and carries no data.
	/// </summary>
	public class RefreshPageStateMessage : GalaSoft.MvvmLight.Messaging.MessageBase
	{

	}
}
