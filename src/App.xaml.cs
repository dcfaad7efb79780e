using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Data.Linq;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;
using Timelapse2.Helpers;
using Timelapse2.Infra;
using Timelapse2.Messages;
using Timelapse2.Model;
using Timelapse2.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2
{
	public partial class App : Application
	{
		/// <summary>
		/// Raise this when the schema changes and add the upgrade steps in CreateDatabaseIfNeeded.
		/// </summary>
		public static int LatestDbVersion = 1;
		public const string ApiKeyValue = "YOUR_FLURRY_API_KEY";

		/// <summary>
		/// Provides easy access to the root frame of the Phone Application.
		/// </summary>
		/// <returns>The root frame of the Phone Application.</returns>
		public PhoneApplicationFrame RootFrame { get; private set; }

		public const string ConnectionString = "Data Source=isostore:/Projects.sdf";

		/// <summary>
		/// Constructor for the Application object.
		/// </summary>
		public App()
		{
			// Show graphics profiling information while debugging.
			if (Debugger.IsAttached)
			{
				// Display the current frame rate counters.
				Application.Current.Host.Settings.EnableFrameRateCounter = true;
			}
	 
			// Global handler for uncaught exceptions.
			UnhandledException += Application_UnhandledException;

			// Standard Silverlight initialization
			CreateDatabaseIfNeeded();
			InitializeComponent();

			(Application.Current.Resources["PhoneAccentBrush"] as SolidColorBrush).Color = System.Windows.Media.Color.FromArgb(255, 240, 150, 9);

			// Phone-specific initialization
			InitializePhoneApplication();

			// timout does not work on wp7.5 - https://connect.microsoft.com/VisualStudio/feedback/details/495058/microsoft-phone-applicationidletimeout-does-not-work
			PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
		}

		private bool phoneApplicationInitialized = false;


		#region Db version upgrade

		/// <summary>
		/// Runs before InitializeComponent so the database and schema version are in place before
		/// any page or view model reads it.
		/// </summary>
		private static void CreateDatabaseIfNeeded()
		{
			using (var context = new TimelapseDataContext(ConnectionString))
			{
				if (!context.DatabaseExists())
				{
					// A new database already has every column, so it is only stamped with the
					// latest version.
					context.CreateDatabase();
					context.SubmitChanges();

					var dbUpdater = context.CreateDatabaseSchemaUpdater();
					dbUpdater.DatabaseSchemaVersion = App.LatestDbVersion;
					dbUpdater.Execute();
				}
				else
				{
					var dbUpdater = context.CreateDatabaseSchemaUpdater();
					// Databases below version 1 lack the exported GIF columns; they are added
					// before the version is raised.
					if (dbUpdater.DatabaseSchemaVersion < App.LatestDbVersion && dbUpdater.DatabaseSchemaVersion < 1)
					{
						dbUpdater.AddColumn<Project>("ExportedGif");
						dbUpdater.AddColumn<Project>("ExportedGifSize");
						dbUpdater.AddColumn<Project>("ExportedGifCreated");
					}

					// The version is written and executed even when nothing was added, so the
					// stored version always ends at LatestDbVersion.
					dbUpdater.DatabaseSchemaVersion = App.LatestDbVersion;
					dbUpdater.Execute();
				}
			}
		}

		#endregion

		// Code to execute when the application is launching (eg, from Start)
		// This code will not execute when the application is reactivated
		private void Application_Launching(object sender, LaunchingEventArgs e)
		{
			FlurryWP7SDK.Api.StartSession(ApiKeyValue);

			// The launch count is stored in Settings; the review request is shown only on the
			// third launch.
			Locator.Settings.LaunchNumber++;
			Locator.TrialManager.DetermineIfTrial();

			if (Locator.Settings.LaunchNumber == 3)
				this.ShowReviewUpsell = true;
		}

		public bool ShowReviewUpsell { get; set; }

		// Code to execute when the application is activated (brought to foreground)
		// This code will not execute when the application is first launched
		private void Application_Activated(object sender, ActivatedEventArgs e)
		{
			// Reactivation does not raise Launching, so the session and trial state are set again
			// here.
			FlurryWP7SDK.Api.StartSession(ApiKeyValue);
			Locator.TrialManager.DetermineIfTrial();
		}

		// Code to execute when the application is deactivated (sent to background)
		// This code will not execute when the application is closing
		private void Application_Deactivated(object sender, DeactivatedEventArgs e)
		{
		}

		// Code to execute when the application is closing (eg, user hit Back)
		// This code will not execute when the application is deactivated
		private void Application_Closing(object sender, ClosingEventArgs e)
		{
			ViewModelLocator.Cleanup(); // http://windowsphonegeek.com/tips/catch-back-button-click-events-in-wp7
		}

		// Code to execute if a navigation fails
		private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
		{
			if (Debugger.IsAttached)
			{
				// A navigation has failed; break into the debugger
				Debugger.Break();
			}
			else
			{
				// Outside the debugger the failure is marked handled and reported along with the
				// failed address.
				e.Handled = true;
				App.PromptToSendError(e.Exception, e.Uri.ToString());
			}
		}

		// Code to execute on Unhandled Exceptions
		private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			if (Debugger.IsAttached)
			{
				// An unhandled exception has occurred; break into the debugger
				Debugger.Break();
			}
			else
			{
				e.Handled = true; // Try to prevent crashing
				App.PromptToSendError(e.ExceptionObject); // crash logins
			}
		}

		// Exceptions that signal either bugs or problems that need to be reported
		public static void PromptToSendError(Exception e, string uri = "")
		{
			Messenger.Default.Send(new UnexpectedErrorMessage(e));
			UsageStats.LogError(e, uri);
		}

		#region Phone application initialization

		// Do not add any additional code to this method
		private void InitializePhoneApplication()
		{
			// Guards against building the frame twice.
			if (phoneApplicationInitialized)
				return;

			// Create the frame but don't set it as RootVisual yet; this allows the splash
			// screen to remain active until the application is ready to render.
			RootFrame = new RadPhoneApplicationFrame();
			RootFrame.Navigated += CompleteInitializePhoneApplication;

			// Handle navigation failures
			RootFrame.NavigationFailed += RootFrame_NavigationFailed;

			phoneApplicationInitialized = true;
		}

		// Do not add any additional code to this method
		private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
		{
			// Set the root visual to allow the application to render
			if (RootVisual != RootFrame)
				RootVisual = RootFrame;

			// Remove this handler since it is no longer needed
			RootFrame.Navigated -= CompleteInitializePhoneApplication;
		}

		#endregion
	}
}
