/*
 * Adds connection state to Device: when it was last seen, whether it is online, its IP address and
 * a free-text status; no logic.
 */
using AldeVel.Models.Settings;
using System;
using System.ServiceModel;
using Newtonsoft.Json;
using AldeVel.Attributes;

namespace AldeVel.Models.Base
{
    public abstract class ConnectedDevice : Device
    {
        public DateTimeOffset LastSeen { get; set; }

        public Boolean IsOnline { get; set; }

        public string IpAddress { get; set; }
        public string Status { get; set; }
    }
}
