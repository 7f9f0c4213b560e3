/*
 * Holds one download progress report for scripts: the source it concerns, how far it has got, and
 * its status.
 */
namespace Valvavel.WinPlayer.Events
{
    public class JavascriptDownloadCallBackEventArg
    {
        public JavascriptDownloadCallBackEventArg(string source, long completion, DownloadStatus status)
        {
            Source = source;
            Completion = completion;
            Status = status;
        }
        public string Source { get; set;}
        public long Completion { get; set;}

        public DownloadStatus Status { get; set;}
    }
}
