/*
 * Stand-in for CefSharp's WinForms browser control (ChromiumWebBrowser) with its browser and main
 * frame, and the request contexts. It renders nothing: loading an address runs the request through
 * the control's handlers (ResourceLoader.cs) on a background thread, raises the load events, and
 * paints the address, the status and the start of the text it got. Scripts run in a page are
 * printed to standard output. Loading chrome://crash ends the page's renderer, as in Chromium.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CefSharp.Internals;

namespace CefSharp
{
    public interface IChromiumWebBrowserBase
    {
        string Address { get; }
        bool IsDisposed { get; }
        bool IsBrowserInitialized { get; }
        void Load(string url);
    }

    public interface IWebBrowser : IChromiumWebBrowserBase
    {
        IBrowser GetBrowser();
    }

    public interface IBrowser
    {
        bool IsDisposed { get; }
        IFrame MainFrame { get; }
        void Reload(bool ignoreCache = false);
    }

    public interface IFrame
    {
        bool IsMain { get; }
        string Url { get; }
        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
    }

    public interface IRequestContext : IDisposable
    {
    }

    public class RequestContextSettings
    {
        public string CachePath { get; set; }
    }

    /// <summary>
    /// A browser session of its own. Nothing is cached or stored here, so it only makes its cache
    /// folder, as Chromium does.
    /// </summary>
    public class RequestContext : IRequestContext
    {
        public RequestContext(RequestContextSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.CachePath))
            {
                Directory.CreateDirectory(settings.CachePath);
            }
        }

        public void Dispose()
        {
        }
    }

    public static class WebBrowserExtensions
    {
        public static void Reload(this IChromiumWebBrowserBase browser)
        {
            browser.Load(browser.Address);
        }

        public static void ShowDevTools(this IBrowser browser, IWindowInfo windowInfo = null, int inspectElementAtX = 0, int inspectElementAtY = 0)
        {
            Console.WriteLine("ShowDevTools [" + browser.MainFrame.Url + "]");
        }

        public static void CloseDevTools(this IBrowser browser)
        {
            Console.WriteLine("CloseDevTools [" + browser.MainFrame.Url + "]");
        }
    }

    internal class Browser : IBrowser
    {
        private readonly IChromiumWebBrowserBase _control;
        private readonly Frame _mainFrame = new Frame();

        public Browser(IChromiumWebBrowserBase control)
        {
            _control = control;
        }

        public bool IsDisposed { get; set; }

        public IFrame MainFrame
        {
            get { return _mainFrame; }
        }

        public void Reload(bool ignoreCache = false)
        {
            _control.Load(_control.Address);
        }
    }

    internal class Frame : IFrame
    {
        public bool IsMain
        {
            get { return true; }
        }

        public string Url { get; set; }

        public void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1)
        {
            Console.WriteLine("ExecuteJavaScriptAsync [" + Url + "] " + code.Replace("\r", "\\r").Replace("\n", "\\n"));
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        /// <summary>
        /// How much of a page's text is shown.
        /// </summary>
        private const int PreviewChars = 2000;

        /// <summary>
        /// The browsers not yet closed, oldest first: the first is the main one.
        /// </summary>
        private static readonly List<ChromiumWebBrowser> OpenBrowsers = new List<ChromiumWebBrowser>();

        private readonly Browser _browser;
        private int _loadId;
        private volatile bool _closed;
        private string _shown;

        /// <summary>
        /// requestContext: nothing is cached here, so every context behaves alike.
        /// </summary>
        public ChromiumWebBrowser(string address, IRequestContext requestContext = null)
        {
            Address = address;
            _browser = new Browser(this);
            _shown = address;
            BackColor = Color.White;
            ForeColor = Color.Black;
            SetStyle(ControlStyles.ResizeRedraw, true);
            lock (OpenBrowsers)
            {
                OpenBrowsers.Add(this);
            }
        }

        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IJsDialogHandler JsDialogHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public IDisplayHandler DisplayHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }

        public string Address { get; private set; }
        public bool IsBrowserInitialized { get; private set; }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<AddressChangedEventArgs> AddressChanged;

        internal static ChromiumWebBrowser MainBrowser
        {
            get
            {
                lock (OpenBrowsers)
                {
                    return OpenBrowsers.Count > 0 ? OpenBrowsers[0] : null;
                }
            }
        }

        public IBrowser GetBrowser()
        {
            return _browser;
        }

        public IFrame GetMainFrame()
        {
            return _browser.MainFrame;
        }

        /// <summary>
        /// Navigates to url; before the browser is created it only sets the address it will open.
        /// </summary>
        public void Load(string url)
        {
            Uri uri;
            if (IsBrowserInitialized && !_closed && Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Scheme == "chrome" && uri.Host == "crash")
            {
                Crash(url);
                return;
            }
            Address = url;
            if (!IsBrowserInitialized || _closed)
            {
                return;
            }
            int loadId = Interlocked.Increment(ref _loadId);
            var thread = new Thread(() => Navigate(url, loadId))
            {
                IsBackground = true,
                Name = "ChromiumWebBrowser load"
            };
            thread.Start();
        }

        /// <summary>
        /// The page's own request for url (not a navigation: no load events), as a script in the
        /// page would make it.
        /// </summary>
        internal LoadResult RequestFromPage(string url, string method, byte[] body, System.Collections.Specialized.NameValueCollection headers)
        {
            var request = new Request(url, method, body, null);
            request.Headers.Add(headers);
            string initiator = new Uri(Address).GetLeftPart(UriPartial.Authority);
            return ResourceLoader.Run(this, _browser, _browser.MainFrame, request, false, initiator);
        }

        /// <summary>
        /// Chromium ends the page's renderer for its crash address without navigating, so the address
        /// stays and a reload opens the page that was shown.
        /// </summary>
        private void Crash(string url)
        {
            Show(Address + Environment.NewLine + "The renderer ended: " + url);
            if (RequestHandler != null)
            {
                // An access violation, as the renderer's deliberate crash ends on Windows.
                RequestHandler.OnRenderProcessTerminated(this, _browser, CefTerminationStatus.ProcessCrashed, unchecked((int)0xC0000005), "Renderer crashed at " + url);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (IsBrowserInitialized || _closed)
            {
                return;
            }
            IsBrowserInitialized = true;
            BrowserRefCounter.Add();
            if (LifeSpanHandler != null)
            {
                LifeSpanHandler.OnAfterCreated(this, _browser);
            }
            Load(Address);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_closed)
            {
                _closed = true;
                lock (OpenBrowsers)
                {
                    OpenBrowsers.Remove(this);
                }
                if (IsBrowserInitialized)
                {
                    if (LifeSpanHandler != null)
                    {
                        // Returning false from DoClose lets the close go on; nothing else is done here.
                        LifeSpanHandler.DoClose(this, _browser);
                        LifeSpanHandler.OnBeforeClose(this, _browser);
                    }
                    BrowserRefCounter.Remove();
                }
                _browser.IsDisposed = true;
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var brush = new SolidBrush(ForeColor))
            {
                e.Graphics.DrawString(_shown, Font, brush, ClientRectangle);
            }
        }

        private void Navigate(string url, int loadId)
        {
            var frame = (Frame)_browser.MainFrame;
            RaiseLoadingStateChanged(true);

            var result = ResourceLoader.Run(this, _browser, frame, new Request(url, "GET", null, null), true, "");
            if (_closed)
            {
                return;
            }
            if (loadId != _loadId)
            {
                // A newer navigation replaced this one, as Chromium aborts it.
                RaiseLoadError(frame, LoadResult.Error(CefErrorCode.Aborted, "replaced by a newer navigation"), url);
                return;
            }
            if (result.Failed)
            {
                Show(url + Environment.NewLine + "Load failed: " + result.ErrorCode + " " + result.ErrorText);
                RaiseLoadError(frame, result, url);
                RaiseLoadingStateChanged(false);
                return;
            }

            if (frame.Url != url)
            {
                frame.Url = url;
                var addressChanged = AddressChanged;
                if (addressChanged != null)
                {
                    addressChanged(this, new AddressChangedEventArgs(_browser, url));
                }
            }
            if (LoadHandler != null)
            {
                LoadHandler.OnFrameLoadStart(this, new FrameLoadStartEventArgs(_browser, frame));
            }
            Show(url + Environment.NewLine + result.StatusCode + " " + result.StatusText + "  " + result.MimeType + Environment.NewLine + Environment.NewLine + Preview(result));

            var loadEnd = new FrameLoadEndEventArgs(_browser, frame, result.StatusCode);
            if (LoadHandler != null)
            {
                LoadHandler.OnFrameLoadEnd(this, loadEnd);
            }
            var frameLoadEnd = FrameLoadEnd;
            if (frameLoadEnd != null)
            {
                frameLoadEnd(this, loadEnd);
            }
            RaiseLoadingStateChanged(false);
        }

        private void RaiseLoadingStateChanged(bool isLoading)
        {
            var args = new LoadingStateChangedEventArgs(_browser, isLoading);
            if (LoadHandler != null)
            {
                LoadHandler.OnLoadingStateChange(this, args);
            }
            var loadingStateChanged = LoadingStateChanged;
            if (loadingStateChanged != null)
            {
                loadingStateChanged(this, args);
            }
        }

        private void RaiseLoadError(IFrame frame, LoadResult result, string url)
        {
            var args = new LoadErrorEventArgs(_browser, frame, result.ErrorCode, result.ErrorText, url);
            if (LoadHandler != null)
            {
                LoadHandler.OnLoadError(this, args);
            }
            var loadError = LoadError;
            if (loadError != null)
            {
                loadError(this, args);
            }
        }

        private static string Preview(LoadResult result)
        {
            string mimeType = result.MimeType ?? "";
            bool isText = mimeType.Length == 0 || mimeType.StartsWith("text/") || mimeType.Contains("json") || mimeType.Contains("javascript") || mimeType.Contains("xml");
            if (!isText)
            {
                return "(" + result.Body.Length + " bytes)";
            }
            Encoding encoding = Encoding.UTF8;
            try
            {
                if (!string.IsNullOrEmpty(result.Charset))
                {
                    encoding = Encoding.GetEncoding(result.Charset);
                }
            }
            catch (ArgumentException)
            {
            }
            string text = encoding.GetString(result.Body).TrimStart('\uFEFF');
            return text.Length > PreviewChars ? text.Substring(0, PreviewChars) + "..." : text;
        }

        private void Show(string text)
        {
            _shown = text;
            try
            {
                if (IsHandleCreated && !_closed)
                {
                    BeginInvoke((MethodInvoker)Invalidate);
                }
            }
            catch (InvalidOperationException)
            {
                // Closed meanwhile: nothing left to show on.
            }
        }
    }
}
