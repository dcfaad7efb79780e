/*
 * Empty message that the record page sends whenever energy-saving mode is toggled.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
	public class RecordTurnOffEnergySavingTimer : MessageBase
	{

	}
}
