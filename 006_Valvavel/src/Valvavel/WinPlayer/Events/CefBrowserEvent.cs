/*
 * Callback type for CEF browser messages; the only message is SHUTDOWN.
 */
namespace Valvavel.WinPlayer.Events
{
    public delegate void CefBrowserEvent(CefMessage message);

    public enum CefMessage
    {
        SHUTDOWN
    };
}
