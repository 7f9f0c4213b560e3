/*
 * Passes the browser's loading events on to the owning WebBrowser. It also injects scripts into
 * each frame: printing is disabled when a frame starts loading, and the helper API script runs
 * when the frame finishes.
 */
using Xilium.CefGlue;

namespace WinPlayer.Browser
{
    internal sealed class WebLoadHandler : CefLoadHandler
    {
        private readonly WebBrowser _core;

        public WebLoadHandler(WebBrowser core)
        {
            _core = core;
        }

        protected override void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward)
        {
            _core.OnLoadingStateChanged(isLoading, canGoBack, canGoForward);
        }

        protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
            // Add custom js objects to JSVM in this frame after loaded
            frame.ExecuteJavaScript(Valvavel.WinPlayer.Properties.Resources.UtilsAPI, "", 1);
            // This runs after the injection, so the frame already has the helper objects when the
            // owner is told.
            _core.OnLoadEnd(frame, httpStatusCode);
        }

        protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText,
            string failedUrl)
        {
            _core.OnLoadError(frame, errorCode, errorText, failedUrl);
        }

        protected override void OnLoadStart(CefBrowser browser, CefFrame frame)
        {
            // Replaces window.print with an empty function before the start event is passed on, so
            // page scripts cannot open a print dialog.
            frame.ExecuteJavaScript("window.print=function(){}","",0);
            _core.OnLoadStart(frame);
        }
    }
}
