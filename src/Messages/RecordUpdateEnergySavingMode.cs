namespace Timelapse2.Messages
{
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Enable says whether energy-saving mode turns on or off.
    /// </summary>
    public class RecordUpdateEnergySavingMode : MessageBase
    {
        public bool Enable { get; set; }
    }
}
