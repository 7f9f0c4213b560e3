/*
 * Reports displays by serializing WPFScreen.AllScreens to JSON rather than by querying through the
 * stored WMI connection.
 */
using log4net;
using Newtonsoft.Json;
using Valvavel.WinPlayer.Utils;
using System.Management;

namespace renravik.Wmi
{
    class Win32_Displays
    {
        private Connection WMIConnection;
        private ILog log = LogManager.GetLogger(typeof(Win32_Displays));

        public Win32_Displays(Connection WMIConnection)
        {
            this.WMIConnection = WMIConnection;
        }

        public string GetPropertyValues()
        {
            return JsonConvert.SerializeObject(WPFScreen.AllScreens());
        }
    }
}
