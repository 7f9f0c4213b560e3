/*
 * Switches the Windows screensaver off and back on through the ScreenSaver helper. It reads the
 * current state first, so each call changes something only when needed, and disabling it also
 * stops a screensaver that is already running.
 */
using log4net;
using Valvavel.PlayerContracts.Configuration;
using Valvavel.WinPlayer.Definitions;
using System.Diagnostics;

namespace Valvavel.WinPlayer.Utils
{
    public class ScreensaverControl
    {
        private static ILog log = LogManager.GetLogger(typeof(ScreensaverControl));

        public bool ScreensaverDisabled
        {
            get
            {
                return !ScreenSaver.GetScreenSaverActive();
            }
        }

        /// <summary>
        /// Returns true only when this call changed the setting; false means the screensaver was
        /// already inactive.
        /// </summary>
        public bool DisableScreensaver()
        {
            if (!ScreensaverDisabled)
            {
                log.Debug("DEACTIVATE SCREENSAVER AND KILL POSSIBLY RUNNING SCREENSAVER");
                ScreenSaver.SetScreenSaverActive(false);
                if (ScreenSaver.GetScreenSaverRunning())
                {
                    ScreenSaver.KillScreenSaver();
                }
                return true;
            }
            return false;
        }

        public void EnableScreensaver()
        {
            if (ScreensaverDisabled)
            {
                log.Debug("ENABLE SCREENSAVER");
                ScreenSaver.SetScreenSaverActive(true);
            }
        }
    }
}
