using log4net;
using System;
using WinPlayer;

namespace Valvavel.WinPlayer.Logger
{
    public class WinPlayerLogManager
    {
        private static WinPlayerLogManager _logManager;

        public static CefWebBrowser Browser;

        private WinPlayerLogManager()
        {
        }

        public static ILog GetLogger(Type logger)
        {
            var log = LogManager.GetLogger(logger);
            return new WinPlayerLog(log);
        }
    }
}
