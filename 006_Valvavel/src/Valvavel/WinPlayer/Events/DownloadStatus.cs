/*
 * Status values for a download: done, downloading, failed or canceled.
 */
namespace Valvavel.WinPlayer.Events
{
    public enum DownloadStatus
    {
        DONE,
        DOWNLOADING,
        FAILED,
        CANCELED
    }
}
