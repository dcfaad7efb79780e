/*
 * Messenger message wrapping an Exception. App.PromptToSendError sends it with the content-only
 * constructor before logging the error, and the other constructors add a sender and target.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
	public class UnexpectedErrorMessage : GenericMessage<Exception>
	{
		public UnexpectedErrorMessage(Exception content)
			: base(content)
		{

		}
		public UnexpectedErrorMessage(object sender, Exception content)
			: base(sender, content)
		{

		}
		public UnexpectedErrorMessage(object sender, object target, Exception content)
			: base(sender, target, content)
		{

		}
	}
}
