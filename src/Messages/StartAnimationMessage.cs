/*
 * An MvvmLight message whose string content names an animation to start. Its constructors pass
 * straight to GenericMessage, adding a sender and optionally a target. Open compares that string
 * with "DeletionCompleted".
 */
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
    public class StartAnimationMessage : GenericMessage<string>
    {
        public StartAnimationMessage(string content) : base(content)
        {
        }

        public StartAnimationMessage(object sender, string content) : base(sender, content)
        {
        }

        public StartAnimationMessage(object sender, object target, string content) : base(sender, target, content)
        {
        }
    }
}
