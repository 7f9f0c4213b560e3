/*
 * Lists network adapters as a JSON array of objects with Name, NetConnectionStatus and MACAddress.
 * GetConnectionStatus turns the status code into text.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace renravik.Wmi
{
    class Win32_NetworkAdapters
    {
        private Connection WMIConnection;

        public Win32_NetworkAdapters(Connection WMIConnection)
        {
            this.WMIConnection = WMIConnection;
        }

        public string GetPropertyValues()
        {
            List<JObject> _IfaceCollections = new List<JObject>();
            ManagementScope connectionScope = WMIConnection.GetConnectionScope;
            // Drops Microsoft adapters and those whose PNPDeviceID starts with ROOT\. WQL receives
            // ROOT\\%, and the doubled backslash escapes one backslash.
            SelectQuery query = new SelectQuery("SELECT *  FROM   Win32_NetworkAdapter WHERE  Manufacturer != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\\\\%'");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(connectionScope, query);
            // Any exception ends the loop, but the adapters already added are still serialized, so
            // at worst the result is "[]".
            try
            {
                foreach (ManagementObject mobj in searcher.Get())
                {
                    JObject iFace = new JObject();
                    iFace.Add("Name", mobj["Name"].ToString());
                    iFace.Add("NetConnectionStatus", GetConnectionStatus(mobj["NetConnectionStatus"]));
                    iFace.Add("MACAddress", mobj["MACAddress"]?.ToString());
                    _IfaceCollections.Add(iFace);
                }
            }
            catch (ManagementException)
            {
            }
            catch(Exception)
            {

            }

            return JsonConvert.SerializeObject(_IfaceCollections);
        }

        /// <summary>
        /// Codes 0 to 3 map by name, 4 to 6 become "Hardware error" and 9 becomes "Authentication
        /// Succeeded". Any other number, such as 7, gives "No Information", and null gives
        /// "Unknown".
        /// </summary>
        private JToken GetConnectionStatus(object v)
        {
            if (v != null)
            {
                // Parsing the ToString text accepts any boxed integer type. The returned strings
                // convert to JToken implicitly.
                switch (int.Parse(v.ToString()))
                {
                    case 0:
                        return "Disconnected";
                    case 1:
                        return "Connecting";
                    case 2:
                        return "Connected";
                    case 3:
                        return "Disconnecting";
                    case 4:
                    case 5:
                    case 6:
                        return "Hardware error";
                    case 9:
                        return "Authentication Succeeded";
                    default:
                        return "No Information";
                }
            }
            else
                return "Unknown";
        }
    }
}
