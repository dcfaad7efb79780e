/*
 * Messenger message telling recipients to initialize the camera or clean up, as chosen by Action.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
	public class RecordMessage : MessageBase
	{
		public enum RecordMessageType
		{
			InitializeCamera,
			CleanUp
		}
		public RecordMessageType Action { get; set; }
	}
}
