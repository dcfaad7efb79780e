/*
 * Two enums: one shows or hides the play controls, and one names a cleanup or initialize play
 * action.
 */
using GalaSoft.MvvmLight.Messaging;
using Timelapse2.Infra;

namespace Timelapse2.Messages
{
    public enum PlayControlsVisibility
    {
        Show, Hide
    }
    
    public enum PlayAction
    {
        Cleanup, Initialize
    }
}
