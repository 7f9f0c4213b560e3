/*
 * Hooks the render-process events of CEF through CefRenderProcessHandler. Every override here
 * passes its arguments straight to the base class, so render-side behavior is the library default.
 * Each method is the place to add handling for its event.
 */
using System.Reflection.Emit;
using Xilium.CefGlue;

namespace Valvavel.WinPlayer.ProcessHandlers
{
    /// <summary>
    /// Render process handler class. Overide CefRenderProcessHandler to handle different events in the render process.
    /// </summary>
    internal sealed class RenderProcessHandler : CefRenderProcessHandler
    {
        public RenderProcessHandler()
        {
        }

        protected override void OnWebKitInitialized()
        {
            base.OnWebKitInitialized();
        }

        /// <summary>
        /// Returns the base decision unchanged, so navigations and redirects go through as the base
        /// class decides.
        /// </summary>
        protected override bool OnBeforeNavigation(CefBrowser browser, CefFrame frame,
            CefRequest request, CefNavigationType navigation_type, bool isRedirect)
        {
            return base.OnBeforeNavigation(browser, frame, request, navigation_type, isRedirect);
        }

        protected override void OnBrowserCreated(CefBrowser browser)
        {
            base.OnBrowserCreated(browser);
        }

        protected override void OnBrowserDestroyed(CefBrowser browser)
        {
            base.OnBrowserDestroyed(browser);
        }

        protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            base.OnContextCreated(browser, frame, context);
        }

        protected override void OnContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context)
        {
            base.OnContextReleased(browser, frame, context);
        }

        protected override void OnFocusedNodeChanged(CefBrowser browser, CefFrame frame, CefDomNode node)
        {
            base.OnFocusedNodeChanged(browser, frame, node);
        }

        /// <summary>
        /// The base result is returned as is, so messages from other processes get the default
        /// handling.
        /// </summary>
        protected override bool OnProcessMessageReceived(CefBrowser browser,
            CefProcessId sourceProcess, CefProcessMessage message)
        {
            return base.OnProcessMessageReceived(browser, sourceProcess, message);
        }

        protected override void OnRenderThreadCreated(CefListValue extraInfo)
        {
            base.OnRenderThreadCreated(extraInfo);
        }

        /// <summary>
        /// Uncaught JavaScript exceptions are left to the base implementation; nothing is logged
        /// here.
        /// </summary>
        protected override void OnUncaughtException(CefBrowser browser, CefFrame frame,
            CefV8Context context, CefV8Exception exception, CefV8StackTrace stackTrace)
        {
            base.OnUncaughtException(browser, frame, context, exception, stackTrace);
        }
    }
}
