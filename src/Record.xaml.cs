/*
 * Code-behind for the recording page, which talks to its view model only through the messenger. On
 * arrival it subscribes to camera and energy-saving updates and asks for the camera to be
 * initialized; on leaving it asks for cleanup and unsubscribes. A tap on the viewfinder either
 * wakes the screen from energy-saving mode or requests a recording start or stop at the tap point.
 * Horizontal flicks toggle energy saving, whose state is held in a private flag whose setter also
 * plays the matching storyboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Timelapse2.Helpers;
using Timelapse2.Messages;
using Timelapse2.ViewModel;

namespace Timelapse2
{
	public partial class Record : TimelapsePage
	{
		/// <summary>
		/// Backing field only; set it through IsEnergySavingModeEnabled so the storyboards stay in
		/// step with it.
		/// </summary>
		private bool isEnergySavingModeEnabled;

		public Record()
		{
			InitializeComponent();
			this.ShowTray = false;
		}

		private bool IsEnergySavingModeEnabled
		{
			get { return isEnergySavingModeEnabled; }
			set
			{
				// The opposite storyboard is stopped before the new one begins, so only one runs
				// at a time.
				if (value)
				{
					this.EnergySaving_Disable.Stop();
					this.EnergySaving_Enable.Begin();
				}
				else
				{
					this.EnergySaving_Enable.Stop();
					this.EnergySaving_Disable.Begin();
				}

				isEnergySavingModeEnabled = value;
			}
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			// Handlers are registered on each arrival and removed in OnNavigatedFrom, so they
			// don't pile up across visits.
			Messenger.Default.Register<UpdateVideoBrush>(this, message =>
			{
				this.videoBrush.SetSource(message.Camera);
			});

			Messenger.Default.Register<RecordUpdateEnergySavingMode>(this, message =>
			{
				this.IsEnergySavingModeEnabled = message.Enable;
			});

			Messenger.Default.Send(new RecordMessage { Action = RecordMessage.RecordMessageType.InitializeCamera });
		}

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);

			Messenger.Default.Send(new RecordMessage { Action = RecordMessage.RecordMessageType.CleanUp });
			Messenger.Default.Unregister<UpdateVideoBrush>(this);
			Messenger.Default.Unregister<RecordUpdateEnergySavingMode>(this);
		}

		protected override void OnOrientationChanged(OrientationChangedEventArgs e)
		{
			// In LandscapeRight the preview is rotated 180 degrees about its center, and every
			// other orientation resets it to no rotation.
			if (e.Orientation == PageOrientation.LandscapeRight)
			{
				videoBrush.RelativeTransform = new CompositeTransform() { CenterX = .5, CenterY = .5, Rotation = 180 };
			}
			else
			{
				videoBrush.RelativeTransform = new CompositeTransform() { CenterX = .5, CenterY = .5, Rotation = 0 };
			}

			// The orientation value itself is broadcast, so any listener registered for
			// PageOrientation receives it.
			Messenger.Default.Send(e.Orientation);

			base.OnOrientationChanged(e);
		}

		private void ViewFinder_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
		{
			// While the screen is dimmed, a tap only wakes it and never starts or stops recording.
			if (this.IsEnergySavingModeEnabled)
			{
				this.IsEnergySavingModeEnabled = false;
				Messenger.Default.Send(new RecordTurnOffEnergySavingTimer());
			}
			else
			{
				// The position is taken relative to the viewfinder container, not the page.
				var p = e.GetPosition(this.viewfinderContainer);
				Messenger.Default.Send(new StartStopRecordingMessage() { TapPoint = p });
			}
		}

		/// <summary>
		/// A horizontal flick within 35 degrees of 0 (to the right) dims the screen and one within 35
		/// degrees of 180 (to the left) wakes it, e.g. an angle of 350 dims and 190 wakes; other
		/// flicks do nothing.
		/// </summary>
		private void ViewFinder_EnableEnergySaving(object sender, FlickGestureEventArgs e)
		{
			// IEEERemainder maps 350 to -10, so one absolute-value test covers angles near both 0
			// and 360. The wake test below uses the raw angle because 180 does not wrap.
			if (!this.IsEnergySavingModeEnabled && e.Direction == System.Windows.Controls.Orientation.Horizontal && Math.Abs(Math.IEEERemainder(e.Angle, 360)) < 35)
			{
				this.IsEnergySavingModeEnabled = true;
				Messenger.Default.Send(new RecordTurnOffEnergySavingTimer());
			}
			else if (this.IsEnergySavingModeEnabled && e.Direction == System.Windows.Controls.Orientation.Horizontal && Math.Abs(e.Angle - 180) < 35)
			{
				this.IsEnergySavingModeEnabled = false;
				Messenger.Default.Send(new RecordTurnOffEnergySavingTimer());
			}
		}
	}

	/// <summary>
	/// Message carrying the PhotoCamera whose preview the page shows on its video brush.
	/// </summary>
	public class UpdateVideoBrush
	{
		public PhotoCamera Camera { get; set; }
	}
}
