/*
 * Empty message; OpenViewModel deletes its current project when it receives one.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Timelapse2.Messages
{
    public class DeleteOpenedProject : MessageBase
    {
    }
}
