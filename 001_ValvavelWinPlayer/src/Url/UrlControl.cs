/*
 * Hosts a web page in a Chromium control. When ValidateUrlLoad is on, it keeps reloading until the
 * main frame answers with a 2xx status. A watcher thread polls a shared deadline every 100 ms,
 * load events move that deadline or end the watch, and reloads are marshalled to the UI thread. On
 * disposal it unhooks events, disposes an owned request context and cleans its cache folder once.
 * Its request handlers inject styling into main-frame HTML and hide the PDF toolbar.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.Handler;
using CefSharp.WinForms;
using log4net;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Handlers;
using Valvavel.WinPlayer.Managers;
using Valvavel.WinPlayer.Properties;

namespace Valvavel.WinPlayer.Url
{
    public class UrlControl : ChromiumWebBrowser
    {
        private int _cacheCleanupQueued;
        private IRequestContext _ownedRequestContext;

        private bool _loaded;
        protected ILog _log = LogManager.GetLogger(typeof(UrlControl));
        private bool _runCheck;
        private string _cachePath = string.Empty;
        /// <summary>
        /// Deadline for the current load attempt, written by both the watcher thread and the load
        /// events. It stays at MaxValue until the watcher starts.
        /// </summary>
        private DateTime _timeout = DateTime.MaxValue;

        /// <summary>
        /// When cachePath is empty, no cleanup is queued. Without ownsRequestContext, the given
        /// context is never disposed here.
        /// </summary>
        public UrlControl(string address, string cachePath, IRequestContext requestContext = null, bool ownsRequestContext = false) : base(address, requestContext)
        {
            _cachePath = cachePath;
            if (ownsRequestContext)
            {
                _ownedRequestContext = requestContext;
            }

            RequestHandler = new UrlControlRequestHandler();
            MenuHandler = new MenuHandler();
            Disposed += UrlControl_Disposed;

            if (PlayerConfiguration.Instance.PlayerSettings.Settings.ValidateUrlLoad)
            {
                _log.Debug(Address + " will be monitored for loading. Load timeout for url is " +
                           PlayerConfiguration.Instance.PlayerSettings.Settings.UrlLoadTimeout + "s");

                FrameLoadEnd += UrlControl_FrameLoadEnd;
                LoadError += UrlControl_LoadError;

                _runCheck = true;
                // Each attempt gets UrlLoadTimeout seconds. With 30, a page that never succeeds is
                // reloaded about every 30 s, while a load error or non-2xx response pulls the next
                // reload to 5 s away. The loop ends when _runCheck is cleared by a successful load
                // or by Dispose.
                var watchTask = new Thread(() =>
                {
                    _timeout = DateTime.Now.AddSeconds(PlayerConfiguration.Instance.PlayerSettings.Settings.UrlLoadTimeout);
                    _log.Debug(Address + " starting monitor");

                    while (_runCheck)
                    {
                        Thread.Sleep(100);

                        if (_runCheck && _loaded)
                        {
                            _log.Debug(Address + " was loaded successfully. Stop watch");
                            break;
                        }

                        if (_runCheck && DateTime.Now > _timeout)
                        {
                            _log.Debug(Address + " timed out or failed to load. Reload and reset timer");
                            _loaded = false;
                            ReloadOnUiThread();
                            // Pushing the deadline forward after scheduling the reload keeps the
                            // next 100 ms poll from reloading again at once.
                            _timeout = DateTime.Now
                                .AddSeconds(PlayerConfiguration.Instance.PlayerSettings.Settings
                                    .UrlLoadTimeout);
                        }
                    }

                    _log.Debug(Address + " watcher task terminated");
                });
                watchTask.Start();
            }
            else
            {
                // If validation is disabled always assume the url has been loaded
                _loaded = true;
            }
        }

        private void ReloadOnUiThread()
        {
            try
            {
                // BeginInvoke needs a window handle, so nothing is scheduled before the handle
                // exists or after disposal. The disposal check is repeated on the UI thread
                // because the control can be disposed while the call is queued.
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }

                BeginInvoke((MethodInvoker)(() =>
                {
                    if (!IsDisposed)
                    {
                        this.Reload();
                    }
                }));
            }
            catch (Exception ex)
            {
                _log.Warn(Address + " failed to schedule reload", ex);
            }
        }

        private void UrlControl_LoadError(object sender, LoadErrorEventArgs e)
        {
            // Aborted loads leave the deadline untouched. Every other error moves it to 5 seconds
            // from now.
            if (e.ErrorCode != CefErrorCode.Aborted)
            {
                _log.Debug(Address + " failed to load with error " + e.ErrorCode + ":" + e.ErrorText + ". retry in 5 seconds");
                _timeout = DateTime.Now.AddSeconds(5);
            }
        }

        private void UrlControl_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // Only the main frame counts. A 200-299 status marks success and stops the watcher,
            // and any other status schedules a reload in 5 seconds.
            if (e.Frame.IsMain && e.HttpStatusCode >= 200 && e.HttpStatusCode < 300)
            {
                _log.Debug(Address + " did load successfully with code " + e.HttpStatusCode + ". shutdown watcher");
                _loaded = true;
                _runCheck = false;
            }
            else if (e.Frame.IsMain)
            {
                _log.Debug(Address + " failed to load with code " + e.HttpStatusCode + ". Will schedule reload in 5 seconds");
                _timeout = DateTime.Now.AddSeconds(5);
            }
        }

        private void UrlControl_Disposed(object sender, EventArgs e)
        {
            Disposed -= UrlControl_Disposed;
            // ValidateUrlLoad is read again here to decide whether the constructor subscribed the
            // load events.
            if (PlayerConfiguration.Instance.PlayerSettings.Settings.ValidateUrlLoad)
            {
                FrameLoadEnd -= UrlControl_FrameLoadEnd;
                LoadError -= UrlControl_LoadError;
            }

            ReleaseOwnedRequestContext();
            QueueCacheCleanup();
        }

        private void ReleaseOwnedRequestContext()
        {
            // Interlocked.Exchange takes the context and leaves null in its place, so it is
            // disposed at most once.
            var requestContext = Interlocked.Exchange(ref _ownedRequestContext, null);
            if (requestContext == null)
            {
                return;
            }

            try
            {
                ((IDisposable)requestContext).Dispose();
            }
            catch (Exception ex)
            {
                _log.Warn(Address + " failed to dispose request context", ex);
            }
        }

        private void QueueCacheCleanup()
        {
            // The flag is set to 1 atomically on the first call, so cleanup is queued at most once
            // per control.
            if (string.IsNullOrEmpty(_cachePath) || Interlocked.Exchange(ref _cacheCleanupQueued, 1) == 1)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Cleanup waits 2 seconds on a thread pool thread, off the thread doing the
                // disposal.
                Thread.Sleep(2000);
                FileManager.Instance.CleanFolder(_cachePath);
            });
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the flag lets the watcher loop exit on its next poll.
            _runCheck = false;
            base.Dispose(disposing);
        }

        public bool IsRunning { get; set; }

        public void Play()
        {
            // Environment.TickCount is milliseconds since system start and wraps to negative after
            // about 24.9 days.
            Started = Environment.TickCount;
        }

        public string Identifier { get; set; }
        public int Started { set; get; }

        public void Pause()
        {
        }
    }

    internal class UrlControlRequestHandler : CefSharp.Handler.RequestHandler
    {
        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser,
            IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload,
            string requestInitiator, ref bool disableDefaultHandling)
        {
            // A new resource handler is returned for every request, so the filtering below applies
            // to each resource the browser loads.
            return new UrlControlResourceRequestHandler();
        }
    }

    internal class UrlControlResourceRequestHandler : ResourceRequestHandler
    {
        public UrlControlResourceRequestHandler() : base()
        {
        }

        protected override IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser,
            IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            // Only main-frame responses whose MIME type is exactly text/html get the injection
            // filter, built with the cssFilter resource and the head location.
            if (frame.IsMain && response.MimeType == "text/html")
            {
                return new ValvavelAPIInjectionFilter(Resources.cssFilter,
                    ValvavelAPIInjectionFilter.Locations.head);
            }

            return base.GetResourceResponseFilter(chromiumWebBrowser, browser, frame, request, response);
        }

        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser,
            IFrame frame, IRequest request, IRequestCallback callback)
        {
            // Appending #toolbar=0 asks Chromium's PDF viewer to hide its toolbar. The check
            // matches only a lowercase .pdf at the very end of the URL.
            if (request.Url.EndsWith(".pdf"))
            {
                request.Url += "#toolbar=0";
            }

            return base.OnBeforeResourceLoad(chromiumWebBrowser, browser, frame, request, callback);
        }
    }
}
