/*
 * The logger the player's classes get from WinPlayerLogManager: it logs through the log4net logger
 * it wraps.
 */
using log4net;
using log4net.Core;

namespace Valvavel.WinPlayer.Logger
{
    public class WinPlayerLog : LogImpl
    {
        public WinPlayerLog(ILog log) : base(log.Logger)
        {
        }
    }
}
