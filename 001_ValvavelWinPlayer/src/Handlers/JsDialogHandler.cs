/*
 * Leaves every JavaScript dialog to CefSharp's default handling. Both dialog callbacks return
 * false without using the callback, and the reset and closed notifications do nothing.
 */
using CefSharp;

namespace Valvavel.WinPlayer.Handlers
{
    /// <summary>
    /// Handle Javascript Dialog requests, and provide a default implmentation.
    /// You can suppress the message, set your own return value and provide
    /// a custom message.
    /// </summary>
    /// <seealso cref="CefSharp.IJsDialogHandler" />
    public class JsDialogHandler : IJsDialogHandler
    {
        /// <summary>
        /// Returning false with suppressMessage unchanged lets the default implementation show the
        /// page's alert, confirm or prompt.
        /// </summary>
        bool IJsDialogHandler.OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage)
        {
            return false;
        }

        bool IJsDialogHandler.OnBeforeUnloadDialog(IWebBrowser browserControl, IBrowser browser, string message, bool isReload, IJsDialogCallback callback)
        {
            //We don't set Success on the callback so 'CanClose' will be false
            return false;
        }

        void IJsDialogHandler.OnResetDialogState(IWebBrowser browserControl, IBrowser browser)
        {
        }

        void IJsDialogHandler.OnDialogClosed(IWebBrowser browserControl, IBrowser browser)
        {
        }
    }
}
