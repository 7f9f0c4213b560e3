/*
 * Chooses a resource handler for every browser request and recovers the page after renderer
 * crashes. Requests are routed by URL path under the player identifier. A renderer crash starts a
 * delayed full reload unless three reloads already happened in the last ten minutes, and in that
 * case recovery is left to the guardian.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CefSharp.Callback;
using Valvavel.PlayerContracts.Configuration;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Security.AccessControl;
using log4net;

namespace Valvavel.WinPlayer.Handlers
{
    public class RequestHandler : CefSharp.Handler.RequestHandler
    {
        /// <summary>
        /// Reload budget: at most three crash reloads in any sliding ten-minute window, each
        /// started two seconds after its crash.
        /// </summary>
        private const int MaxReloadsInWindow = 3;
        private static readonly TimeSpan ReloadWindow = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan ReloadDelay = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Times of the reloads inside the window, oldest first. The queue is only touched under
        /// reloadLock.
        /// </summary>
        private readonly Queue<DateTime> recentReloads = new Queue<DateTime>();
        private readonly object reloadLock = new object();

        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser,IBrowser browser,IFrame frame,IRequest request,bool isNavigation,bool isDownload,string requestInitiator,ref bool disableDefaultHandling)
        {
            // Matching uses the lower-cased URL and identifier. Content and media paths go to
            // ContentRequestHandler, api paths to APIRequestHandler and everything else to
            // FilterRequestHandler, with a new handler for each request.
            if (request.Url.ToLower().Contains(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier.ToLower() + "/content/") || request.Url.ToLower().Contains(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier.ToLower() + "/media/"))
            {
                return new ContentRequestHandler();
            }

            if (request.Url.ToLower().Contains(PlayerConfiguration.Instance.PlayerSettings.Settings.Identifier.ToLower() + "/api/"))
            {
                return new APIRequestHandler();
            }

            return new FilterRequestHandler();
        }

        protected override void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser,IBrowser browser,CefSharp.CefTerminationStatus status,int errorCode,string errorMessage)
        {
            _log.Error("Render process terminated. status=" + status + " errorCode=0x" + errorCode.ToString("X8") + " message=" + errorMessage + " url=" + chromiumWebBrowser?.Address);

            lock (reloadLock)
            {
                var now = DateTime.Now;
                // Example: reloads happened at 0, 2 and 5 min. A crash at 7 min finds three
                // entries and is not reloaded. A crash at 11 min drops the 0 min entry, finds two,
                // reloads and records 11.
                while (recentReloads.Count > 0 && now - recentReloads.Peek() > ReloadWindow)
                {
                    recentReloads.Dequeue();
                }

                if (recentReloads.Count >= MaxReloadsInWindow)
                {
                    _log.Error("Render process has crashed " + recentReloads.Count + " times within " + ReloadWindow.TotalMinutes + " minutes. Not reloading, leaving recovery to Guardian.");
                    return;
                }

                recentReloads.Enqueue(now);
            }

            // The reload runs as a thread-pool continuation two seconds later, outside the lock.
            // It skips disposed browsers, and Reload(true) bypasses the cache.
            Task.Delay(ReloadDelay).ContinueWith(t =>
            {
                try
                {
                    if (chromiumWebBrowser == null || chromiumWebBrowser.IsDisposed || browser == null || browser.IsDisposed)
                    {
                        _log.Warn("Browser is disposed. Skip reload after render process termination.");
                        return;
                    }

                    _log.Info("Reloading player page after render process termination");
                    browser.Reload(true);
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to reload player page after render process termination", ex);
                }
            });
        }
        protected static ILog _log = LogManager.GetLogger(typeof(RequestHandler));
               

    }
}
