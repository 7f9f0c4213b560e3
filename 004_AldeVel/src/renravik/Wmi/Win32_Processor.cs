/*
 * Reads every Win32_Processor object as "Property: value" lines, for the properties settings.xml lists
 * under Win32_Processor.
 */
using System;
using System.Collections.Generic;

namespace renravik.Wmi
{
    class Win32_Processor : IWMI
    {
        private Connection WMIConnection;

        public Win32_Processor(Connection WMIConnection)
        {
            this.WMIConnection = WMIConnection;
        }

        public IList<String> GetPropertyValues()
        {
            return WMIReader.GetPropertyValues(WMIConnection, "SELECT * FROM Win32_Processor", "Win32_Processor");
        }
    }
}
