namespace Timelapse2.ViewModel
{
    /// <summary>
    /// Steps of the video export screen, from details to confirmation.
    /// </summary>
    public enum ExportVideoMode
    {
        Details,
        Exporting,
        ErrorExporting,
        Confirmation
    }
}
