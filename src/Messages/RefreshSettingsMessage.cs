/*
 * An empty MvvmLight message that signals a settings refresh by its type alone.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
    public class RefreshSettingsMessage: MessageBase
    {
    }
}
