/*
 * Message types passed through the MVVM Light Messenger between view models and pages. They show
 * or hide a progress indicator, refresh the opened project page, carry play actions and play
 * control visibility, and navigate to a page by its path.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
    public class ToggleProgressIndicatorMessage : MessageBase
    {
        /// <summary>
        /// True shows the indicator and false hides it; OpenViewModel sends true while deleting and
        /// false once deletion succeeds.
        /// </summary>
        public bool ShowProgress { get; set; }
        public string OptionalText { get; set; }
    }

    public class RefreshOpenedProject
    {
        /// <summary>
        /// Has no members; its type alone tells OpenViewModel to drop its cached label and image.
        /// </summary>
        public class RefreshOpenedProjectPage : MessageBase
        {
            // This uses all defaults
        }
    }

    public class PlayMessage : GenericMessage<PlayAction>
    {
        public PlayMessage(PlayAction content) : base(content) { }
        public PlayMessage(object sender, PlayAction content) : base(sender, content) { }
        public PlayMessage(object sender, object target, PlayAction content) : base(sender, target, content) { }
    }

    public class PlayControlsMessage : GenericMessage<PlayControlsVisibility>
    {
        public PlayControlsMessage(PlayControlsVisibility content) : base(content) { }
        public PlayControlsMessage(object sender, PlayControlsVisibility content) : base(sender, content) { }
        public PlayControlsMessage(object sender, object target, PlayControlsVisibility content) : base(sender, target, content) { }
    }

    public class GoToPageMessage : MessageBase
    {
        /// <summary>
        /// Page path such as "/Record.xaml", in the form OpenViewModel sends it.
        /// </summary>
        public string Uri { get; set; }

        public GoToPageMessage(string uri)
        {
            Uri = uri;
        }
    }
}
