/*
 * Runs a WQL query on the connection's scope. For each result object, it returns one "Property:
 * value" string per name that XMLConfig lists for className.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace renravik.Wmi
{
    class WMIReader
    {

        public static IList<string> GetPropertyValues(Connection WMIConnection, string SelectQuery, string className)
        {
            ManagementScope connectionScope = WMIConnection.GetConnectionScope;
            List<string> propertyValues = new List<string>();
            SelectQuery query = new SelectQuery(SelectQuery);
            
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(connectionScope, query))
            try
            {
                using (ManagementObjectCollection results = searcher.Get())
                foreach (ManagementObject mobj in results)
                using (mobj)
                {
                    // The name list is read from settings.xml again for every object.
                    List<string> contents = XMLConfig.GetSettings(className);
                    foreach (string p in contents)
                    {
                        try
                        {
                            // A property that is absent or null throws and is skipped. A
                            // ManagementException from the search returns what was gathered so
                            // far.
                            propertyValues.Add(p + ": " + mobj[p].ToString());
                        }
                        catch (SystemException)
                        {
                        }
                    }
                }
            }
            catch (ManagementException)
            {
            }

            return propertyValues;
        }
    }
}
