/*
 * Controls browser window lifetime: the page can never open popups, and closing follows the
 * default path.
 */
using CefSharp;

namespace Valvavel.WinPlayer.Handlers
{
    public class LifeSpanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// Returning false lets the normal close go ahead.
        /// </summary>
        public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            return false;
        }

        public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {

        }

        public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {

        }

        /// <summary>
        /// Returning true with newBrowser null cancels the popup, so window.open calls and
        /// new-window links open nothing.
        /// </summary>
        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            return true;
        }
    }
}
