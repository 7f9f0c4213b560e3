/*
 * Holds shared version strings, names and the watchdog pipe address, which matches the one
 * GuardianConnection dials. The const values are compiled into each caller, so changing them
 * requires rebuilding the callers.
 */
using System;

namespace Valvavel.PlayerContracts
{
    public class Constants
    {
        public const String PlayerVersion = "10.23.99.*";
        public const String PlayerFileVersion = "10.23.99";
        public const String ApplicationName = "Valvavel Player";
        public const String Company = "Valvavel";
        public const String GuardianUrl = "net.pipe://localhost/Player10Guardian";

        private Constants() { }

        public static String PARENT_PROCESS_PARAM = "--host-process-id";
        public static String ServiceName = "Valvavel Player 10 Guardian";

    }
}
