/*
 * Reads the first Win32_OperatingSystem object into four entries: Name, FreePhysicalMemory,
 * TotalMemory and Locale.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace renravik.Wmi
{
    class Win32_OperatingSystem
    {

        private Connection WMIConnection;

        public Win32_OperatingSystem(Connection WMIConnection)
        {
            this.WMIConnection = WMIConnection;
        }

        public Dictionary<string, string> GetData()
        {
            Dictionary<String, String> _tmpData = new Dictionary<string, string>();
            ManagementScope connectionScope = WMIConnection.GetConnectionScope;
            SelectQuery query = new SelectQuery("SELECT Caption, OSArchitecture, CSDVersion, FreePhysicalMemory, TotalVisibleMemorySize, Locale" +
                                                  " FROM Win32_OperatingSystem");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(connectionScope, query);
            try
            {
                foreach (ManagementObject mobj in searcher.Get())
                {
                    // Only ManagementException is caught, so a null value here throws out of
                    // GetData instead of being skipped.
                    String osname = mobj["Caption"].ToString();
                    // Name is Caption and OSArchitecture joined by one space.
                    osname = osname + " " + mobj["OSArchitecture"].ToString();

                    _tmpData.Add("Name", osname);
                    // WMI reports both memory sizes in kilobytes, so multiplying by 1024 gives
                    // bytes: 8388608 becomes 8589934592, which fits in a long.
                    _tmpData.Add("FreePhysicalMemory", (long.Parse(mobj["FreePhysicalMemory"].ToString()) * 1024).ToString());
                    _tmpData.Add("TotalMemory", (long.Parse(mobj["TotalVisibleMemorySize"].ToString()) * 1024).ToString());
                    _tmpData.Add("Locale", mobj["Locale"].ToString());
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
