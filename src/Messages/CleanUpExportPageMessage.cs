namespace Timelapse2.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Carries no data; sent each time the export page is left.
    /// </summary>
    public class CleanUpExportPageMessage : MessageBase
    {
        
    }
}
