/*
 * Empty message type; its type alone is the signal.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
    public class UploadToAzureInitMessage : MessageBase
    {

    }
}
