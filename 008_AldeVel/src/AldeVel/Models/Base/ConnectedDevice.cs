/*
 * Abstract device base that adds a last-seen time, an online flag, an IP address string and a
 * free-text status.
 */
using System;

namespace AldeVel.Models.Base
{
    public abstract class ConnectedDevice : Device
    {
        public DateTimeOffset LastSeen { get; set; }
        public bool IsOnline { get; set; }
        public string IpAddress { get; set; }
        public string Status { get; set; }
    }
}
