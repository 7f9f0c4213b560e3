/*
 * Sets the application-level CEF hooks. It registers the media and player URL schemes. It also
 * gives CEF one render-process handler and one browser-process handler, each created with the app
 * and returned on every request.
 */
using Valvavel.WinPlayer.ProcessHandlers;
using Xilium.CefGlue;

namespace Valvavel.WinPlayer
{
    internal sealed class CEFApp : CefApp
    {

        private RenderProcessHandler _processHandler = new RenderProcessHandler();
        private BrowserProcessHandler _browserProcessHandler = new BrowserProcessHandler();
        /// <summary>
        /// The empty body leaves CEF's command-line switches unchanged.
        /// </summary>
        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
        }

        protected override void OnRegisterCustomSchemes(CefSchemeRegistrar registrar)
        {
            // All three flags are false, so this is registered as a non-standard scheme rather
            // than one parsed like http.
            registrar.AddCustomScheme("media", false, false, false);
            registrar.AddCustomScheme("player", false, false, false);

            base.OnRegisterCustomSchemes(registrar);
        }

        
        protected override CefRenderProcessHandler GetRenderProcessHandler()
        {
            return _processHandler;
        }

        protected override CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            return _browserProcessHandler;
        }
    }
}
