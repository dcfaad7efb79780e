/*
 * Empty messenger message, so only its type means anything to recipients.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
	public class GoBackMessage : MessageBase
	{

	}
}
