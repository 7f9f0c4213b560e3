/*
 * Setup input holding only a host name.
 */
using System.ServiceModel;

namespace AldeVel.Models.Settings
{
    public class SetupSettings
    {
        public string Hostname { get; set; }

        public SetupSettings()
        {
        }
    }
}
