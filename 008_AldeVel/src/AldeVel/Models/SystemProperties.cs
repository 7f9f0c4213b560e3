/*
 * Resource holding total capacity and free space as 64-bit counts, plus a serial number.
 */
namespace AldeVel.Models
{
    public class SystemProperties:Base.Resource
    {
        public long TotalCapacity { get; set; }
        public long TotalFreeSpace { get; set; }
        public string SerialNumber { get; set; }
        
        public SystemProperties()
            :base()
        {
        }
    }
}
