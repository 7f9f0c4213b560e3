/*
 * Reads every Win32_BIOS object as "Property: value" lines, for the properties settings.xml lists
 * under Win32_BIOS.
 */
using System;
using System.Collections.Generic;

namespace renravik.Wmi
{
    class Win32_BIOS : IWMI
    {
        private Connection WMIConnection;

        public Win32_BIOS(Connection WMIConnection)
        {
            this.WMIConnection = WMIConnection;
        }

        public IList<String> GetPropertyValues()
        {
            return WMIReader.GetPropertyValues(WMIConnection, "SELECT * FROM Win32_BIOS", "Win32_BIOS");
        }
    }
}
