namespace Timelapse2.ViewModel
{
    /// <summary>
    /// States the capture page can be in while shooting a timelapse.
    /// </summary>
    public enum PageState
    {
        Paused,
        Focusing,
        OnTimer,
        Saving
    }
}
