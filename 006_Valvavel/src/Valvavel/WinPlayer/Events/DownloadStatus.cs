namespace Valvavel.WinPlayer.Events
{
    /// <summary>
    /// The state of a download started from JavaScript.
    /// </summary>
    public enum DownloadStauts
    {
        DONE,
        DOWNLOADING,
        FAILED
    }
}
