/*
 * Resource holding storage capacity and free space as longs, plus a serial number string.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class SystemProperties : Resource
    {
        public long TotalCapacity { get; set; }
        public long TotalFreeSpace { get; set; }
        public string SerialNumber { get; set; }

        public SystemProperties()
        {
        }
    }
}
