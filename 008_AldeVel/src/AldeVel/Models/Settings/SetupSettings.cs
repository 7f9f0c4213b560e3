/*
 * Holds only a host name, with an empty constructor.
 */
namespace AldeVel.Models.Settings
{
    public class SetupSettings
    {
        public SetupSettings()
        {
        }

        public string Hostname { get; set; }
    }
} 
