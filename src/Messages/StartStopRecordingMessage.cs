/*
 * Carries the viewfinder tap point that starts or stops recording.
 */
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
	public class StartStopRecordingMessage : MessageBase
	{
		public Point TapPoint { get; set; }
	}
}
