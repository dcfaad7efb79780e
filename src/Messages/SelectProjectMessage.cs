/*
 * Messenger message carrying the Project the user picked. The constructors pass content, sender
 * and target straight to GenericMessage, and the main page uses the content-only one.
 */
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Model;

namespace Timelapse2.Messages
{
	public class SelectProjectMessage : GenericMessage<Project>
	{
		public SelectProjectMessage(Project content)
			: base(content)
		{

		}
		public SelectProjectMessage(object sender, Project content)
			: base(sender, content)
		{

		}
		public SelectProjectMessage(object sender, object target, Project content)
			: base(sender, target, content)
		{

		}
	}
}
