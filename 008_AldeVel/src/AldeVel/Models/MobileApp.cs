/*
 * Device type that adds a User reference.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class MobileApp : Device
    {
        public User User { get; set; }
    }
}
