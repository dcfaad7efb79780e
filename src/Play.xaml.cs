/*
 * Runs the playback page. On each fresh arrival it sends a playback Initialize request and
 * subscribes to show/hide requests, which it answers by running one of two storyboards. On
 * leaving, it requests Cleanup, hides the controls and drops that subscription. A thumbnail tap
 * does not change visibility itself; it sends the opposite request through the messenger, so every
 * toggle goes through the same handler.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Timelapse2.Infra;
using Timelapse2.Messages;
using Timelapse2.Model;

namespace Timelapse2
{
	public partial class Play : TimelapsePage
	{
		/// <summary>
		/// Records which storyboard ran last, so a repeated Show or Hide request returns early
		/// instead of restarting the animation.
		/// </summary>
		private bool controlsAreShown;
		/// <summary>
		/// The constructor sets this to false; OnNavigatedTo sets it to true after the setup and
		/// OnNavigatedFrom, which cleans up, sets it to false again, so each arrival sets up anew.
		/// </summary>
		private bool IsBackButton = true;

		public Play()
		{
			InitializeComponent();
			ShowTray = false;
			IsBackButton = false;
		}

		protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			if (IsBackButton)
			{
				return;
			}

			Messenger.Default.Send(new PlayMessage(PlayAction.Initialize));
			Messenger.Default.Register<PlayControlsMessage>(this, message =>
			{
				switch (message.Content)
				{
					case PlayControlsVisibility.Show:
						if (controlsAreShown)
						{
							return;
						}
						// Stopping the opposite storyboard first lets a show interrupt a hide that
						// is still playing, and the same holds in the hide branch.
						HideControls.Stop();
						ShowControls.Begin();
						controlsAreShown = true;
						break;
					case PlayControlsVisibility.Hide:
						if (!controlsAreShown)
						{
							return;
						}
						ShowControls.Stop();
						HideControls.Begin();
						controlsAreShown = false;
						break;
					default:
						throw new ArgumentOutOfRangeException("message");
				}
			});

			IsBackButton = true;
		}

		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);

			Messenger.Default.Send(new PlayMessage(PlayAction.Cleanup));

			// Hide immediatelly
			HideControls.Begin();
			controlsAreShown = false;

			Messenger.Default.Unregister<PlayControlsMessage>(this);
			IsBackButton = false;
		}

		private void ThumbnailTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
		{
			// This only has an effect while the handler from OnNavigatedTo is registered, that is,
			// between arrival and departure.
			Messenger.Default.Send(new PlayControlsMessage(controlsAreShown ? PlayControlsVisibility.Hide : PlayControlsVisibility.Show));
		}
	}
}
