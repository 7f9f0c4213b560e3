/*
 * Holds shared version strings, names and the watchdog address that the Guardian hosts and
 * GuardianConnection dials: its named pipe, or the address in VALVAVEL_GUARDIAN_URL where that is
 * set (a net.tcp address on a machine without named pipes). The const values are compiled into
 * each caller, so changing them requires rebuilding the callers.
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
        public static String GuardianUrl
        {
            get { return Environment.GetEnvironmentVariable("VALVAVEL_GUARDIAN_URL") ?? "net.pipe://localhost/Player10Guardian"; }
        }

        private Constants() { }

        public static String PARENT_PROCESS_PARAM = "--host-process-id";
        public static String ServiceName = "Valvavel Player 10 Guardian";

    }
}
