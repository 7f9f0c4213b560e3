/*
 * Reads Win32_ComputerSystem through the given connection into a dictionary from property name to
 * text. GetData asks for a fixed set of properties and joins OEMStringArray with commas.
 * GetAllData takes every property as its ToString text. Both read only the first object returned.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace renravik.Wmi
{
    class Win32_ComputerSystem
    {
        private Connection WMIConnection;

        public Win32_ComputerSystem(Connection WMIConnection)
        {
            this.WMIConnection = WMIConnection;
        }

        public Dictionary<string, string> GetData()
        {
            Dictionary<String, String> _tmpData = new Dictionary<string, string>();
            ManagementScope connectionScope = WMIConnection.GetConnectionScope;
            // Only the properties named here can appear as keys. Names are unique within one
            // object, so Add never meets a duplicate.
            SelectQuery query = new SelectQuery("SELECT Model, Name, Manufacturer, CurrentTimeZone, DaylightInEffect, EnableDaylightSavingsTime, ChassisSKUNumber, NumberOfLogicalProcessors, NumberOfProcessors, OEMStringArray, SystemFamily, SystemSKUNumber, SystemType " +
                                                  "  FROM Win32_ComputerSystem");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(connectionScope, query);
            try
            {
                foreach (ManagementObject mobj in searcher.Get())
                {
                    // Each property has its own try, so a failing value, such as a null whose
                    // ToString throws, drops only that key.
                    foreach (PropertyData p in mobj.Properties)
                    {
                        try
                        {
                            if (p.Name.Equals("OEMStringArray"))
                            {
                                // {"a", "b"} builds "a,b," and the last character is cut to store
                                // "a,b". An empty array builds "" and the key is left out.
                                var v = (string[])p.Value;
                                var strVariables = "";
                                foreach (var s in v)
                                {
                                    strVariables = strVariables + s + ",";
                                }
                                if (strVariables.Length > 0)
                                    _tmpData.Add(p.Name, strVariables.Substring(0, strVariables.Length - 1));
                            }   
                            else
                                _tmpData.Add(p.Name, p.Value.ToString());
                        }
                        catch { }
                    }
                    // The break stops after the first instance.
                    break;
                }
            }
            catch (ManagementException)
            {
            }

            return _tmpData;
        }

        public Dictionary<string, string> GetAllData()
        {
            Dictionary<String, String> _tmpData = new Dictionary<string, string>();
            ManagementScope connectionScope = WMIConnection.GetConnectionScope;
            SelectQuery query = new SelectQuery("SELECT * FROM Win32_ComputerSystem");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(connectionScope, query);
            try
            {
                foreach (ManagementObject mobj in searcher.Get())
                {
                    foreach (PropertyData p in mobj.Properties)
                    {
                        try
                        {
                            // A null value throws here, and that property is left out of the
                            // dictionary.
                            _tmpData.Add(p.Name, p.Value.ToString());
                        }
                        catch { }
                    }
                    // As in GetData, only the first instance is read.
                    break;
                }
            }
            catch (ManagementException)
            {
            }

            return _tmpData;
        }
    }
}
