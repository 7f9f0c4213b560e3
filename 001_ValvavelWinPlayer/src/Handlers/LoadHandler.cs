/*
 * Receives page load notifications and ignores them all: load start, load end, load errors and
 * loading state changes trigger no action.
 */
using CefSharp;


namespace Valvavel.WinPlayer.Handlers
{
    internal class LoadHandler : ILoadHandler
    {
        public void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs)
        {

        }

        public void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs)
        {

        }

        /// <summary>
        /// Load errors are neither retried nor logged here.
        /// </summary>
        public void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs)
        {

        }

        public void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs)
        {

        }
    }
}
