/*
 * Four file states, numbered 0 to 3 by position.
 */
namespace Valvavel.WinPlayer.Definitions
{
    public enum FileStatus
    {
        Missing,
        Ready,
        Processing,
        Failed
    }
}
