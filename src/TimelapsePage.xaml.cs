/*
 * Base page that, while it is the current page, answers app-wide messenger requests: navigate to a
 * URI, go back, show an unexpected-error toast and toggle the system tray progress indicator.
 * Handlers are registered in OnNavigatedTo and removed in OnNavigatedFrom, so a page reacts to
 * these messages only while it is shown. Subclasses set ShowTray before arrival to decide whether
 * the system tray is visible on their page.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Coding4Fun.Phone.Controls;
using Timelapse2.Messages;
using Timelapse2.Helpers;

namespace Timelapse2
{
	public class TimelapsePage : PhoneApplicationPage
	{
		protected bool IsUserBackingIntoApp;
		protected bool ShowTray = true;

		public TimelapsePage()
		{
			IsUserBackingIntoApp = false;
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			Messenger.Default.Register<GoToPageMessage>(this, SendToDifferentUri);
			Messenger.Default.Register<GoBackMessage>(this, GoBack);
			Messenger.Default.Register<UnexpectedErrorMessage>(this, ShowNotification);
			Messenger.Default.Register<ToggleProgressIndicatorMessage>(this, ToggleProgressIndicator);

			SystemTray.IsVisible = ShowTray;
		}

		private void ToggleProgressIndicator(ToggleProgressIndicatorMessage message)
		{
			// The indicator is created on first use; the placeholder text given there is replaced
			// at once by the message's OptionalText.
			EnsureProgressIndicatorExists();
			SystemTray.ProgressIndicator.IsVisible = message.ShowProgress;
			SystemTray.ProgressIndicator.Text = message.OptionalText;
		}

		private static void EnsureProgressIndicatorExists()
		{
			if (SystemTray.ProgressIndicator == null)
			{
				var progressIndicator = new ProgressIndicator
				{
					IsIndeterminate = true,
					Text = "Click me..."
				};
				SystemTray.ProgressIndicator = progressIndicator;
			}
		}

		private void ShowNotification(UnexpectedErrorMessage obj)
		{
			var tp = new ToastPrompt
			{
				Title = "We are sorry, there was an unexpected error",
				Message = "Tap here to notify developer",
				TextOrientation = System.Windows.Controls.Orientation.Horizontal,
				MillisecondsUntilHidden = 10000
			};

			// Tapping the toast opens an email draft whose body holds device information and the
			// exception text carried in the message's Content.
			tp.Tap += (sender, args) =>
				{
					var emailComposeTask = new EmailComposeTask()
					{
						To = "support@developer.example",
						Body = "Device:\n" + Utilities.GetDeviceInfo() + "\nException details:\n" + obj.Content,
						Subject = "Timelapse Pro v" + Utilities.GetAppVersion() + " - unhandled exception"
					};

					emailComposeTask.Show();
				};

			tp.Show();
		}

		private void SendToDifferentUri(GoToPageMessage message)
		{
			// RelativeOrAbsolute accepts both page paths such as "/UploadVideoToSkyDrive.xaml" and
			// full URIs.
			var uri = new Uri(message.Uri, UriKind.RelativeOrAbsolute);
			NavigationService.Navigate(uri);
		}

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);
			// Each call passes the same handler used when registering, so only these four
			// subscriptions are removed and any others the page holds stay in place.
			Messenger.Default.Unregister<GoToPageMessage>(this, SendToDifferentUri);
			Messenger.Default.Unregister<GoBackMessage>(this, GoBack);
			Messenger.Default.Unregister<UnexpectedErrorMessage>(this, ShowNotification);
			Messenger.Default.Unregister<ToggleProgressIndicatorMessage>(this, ToggleProgressIndicator);
		}

		private void GoBack(GoBackMessage obj)
		{
			// With no back history the request is ignored.
			if (NavigationService.CanGoBack)
			{
				NavigationService.GoBack();
			}
		}
	}
}
