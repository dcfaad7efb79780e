namespace Timelapse2.Messages
{
    using System.Windows;
    using Microsoft.Phone;
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Carries no data; sending it is the whole signal.
    /// </summary>
    public class SaveSettingsMessage : MessageBase
    {
        
    }
}
