/*
 * Delegate type whose handlers receive one JavascriptDownloadCallBackEventArg argument.
 */
namespace Valvavel.WinPlayer.Events
{
    public delegate void JavascriptDownloadCallBackEvent(JavascriptDownloadCallBackEventArg arg);
}
