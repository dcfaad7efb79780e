namespace Timelapse2.ViewModel
{
    /// <summary>
    /// Steps of the SkyDrive upload screen, from intro to confirmation.
    /// </summary>
    public enum UploadToSkyDriveMode
    {
        Intro,
        Details,
        Uploading,
        Error,
        Confirmation
    }
}
