/*
 * Delegate type for key handlers that take a sender and KeyUpEventArgs.
 */
namespace Valvavel.WinPlayer.Utils
{
    public delegate void KeyPress(object sender, KeyUpEventArgs args);
}
