/*
 * Creates the CEF resource handlers for a custom scheme. The constructor loads the mime-type
 * table, takes the DisplayManager singleton and the application, and sets the PlayerConfiguration
 * logger to the PlayerHandler log.
 */
using Screensaver;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Contracts;
using Valvavel.WinPlayer.Logger;
using Valvavel.WinPlayer.Services.Definitions;
using Xilium.CefGlue;

namespace Valvavel.WinPlayer.SchemeHandler
{
    internal sealed class PlayerHandlerFactory : CefSchemeHandlerFactory
    {
        private WebServerSetup _mimetypes;
        private DisplayManager _displayManager;
        private IApplication _application;

        public PlayerHandlerFactory(IApplication application)
        {
            _mimetypes = WebServerSetup.Load();
            _displayManager = DisplayManager.Instance;
            _application = application;
            PlayerConfiguration.Instance.SetLogger(WinPlayerLogManager.GetLogger(typeof(PlayerHandler)));
        }

        protected override CefResourceHandler Create(
            CefBrowser browser,
            CefFrame frame,
            string schemeName,
            CefRequest request)
        {
            // Browser, frame, scheme and request are ignored, and each request gets a new
            // PlayerHandler that shares these three objects.
            return new PlayerHandler(this._mimetypes, this._displayManager, this._application);
        }
    }
}
