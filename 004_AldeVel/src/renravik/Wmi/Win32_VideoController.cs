/*
 * Reads every Win32_VideoController object as "Property: value" lines, for the properties settings.xml lists
 * under Win32_VideoController.
 */
using System;
using System.Collections.Generic;

namespace renravik.Wmi
{
    class Win32_VideoController : IWMI
    {
        private Connection WMIConnection;

        public Win32_VideoController(Connection WMIConnection)
        {
            this.WMIConnection = WMIConnection;
        }

        public IList<String> GetPropertyValues()
        {
            return WMIReader.GetPropertyValues(WMIConnection, "SELECT * FROM Win32_VideoController", "Win32_VideoController");
        }
    }
}
