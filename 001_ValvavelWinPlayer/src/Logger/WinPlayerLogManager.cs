using System;
using log4net;
using CefSharp.WinForms;

namespace Valvavel.WinPlayer.Logger
{
    public class WinPlayerLogManager
    {
        private static WinPlayerLogManager _logManager = null;

        public static ChromiumWebBrowser Browser = null;

        private static volatile bool _browserLoggingEnabled = true;

        private WinPlayerLogManager()
        { }

        public static ILog GetLogger(Type logger)
        {
            return new WinPlayerLog(LogManager.GetLogger(logger));
        }

        internal static void SetBrowser(ChromiumWebBrowser browser)
        {
            Browser = browser;
            _browserLoggingEnabled = browser != null;
        }

        internal static void DisableBrowserLogging()
        {
            _browserLoggingEnabled = false;
            Browser = null;
        }

        internal static bool IsBrowserLoggingEnabled
        {
            get
            {
                return _browserLoggingEnabled;
            }
        }
    }
}
