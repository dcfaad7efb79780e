namespace Timelapse2.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Carries no data; sent on the first arrival at the video export page.
    /// </summary>
    public class InitExportVideoMessage : MessageBase
    {
    }
}
