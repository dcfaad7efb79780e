namespace Timelapse2.ViewModel
{
    /// <summary>
    /// States of an upload to Azure, including unavailable and error.
    /// </summary>
    public enum UploadToAzureMode
    {
        None,
        Uploading,
        Unavailable,
        Error,
        Confirmation
    }
}
