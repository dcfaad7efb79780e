/*
 * Message carrying a Live Connect session, set through the constructor and still settable
 * afterwards.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Live;

namespace Timelapse2.Messages
{
    class UploadAuthenticatedMessage : MessageBase
    {
        public LiveConnectSession Session { get; set; }

        public UploadAuthenticatedMessage(LiveConnectSession session)
        {
            Session = session;
        }
    }
}
