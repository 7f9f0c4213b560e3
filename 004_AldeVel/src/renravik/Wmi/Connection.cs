/*
 * The WMI connection the readers share: the local machine's root\cimv2 namespace, connected on
 * first use.
 */
using System.Management;

namespace renravik.Wmi
{
    class Connection
    {
        private ManagementScope connectionScope;

        public ManagementScope GetConnectionScope
        {
            get
            {
                if (connectionScope == null)
                {
                    connectionScope = new ManagementScope(@"\\.\root\cimv2");
                    connectionScope.Connect();
                }
                return connectionScope;
            }
        }
    }
}
