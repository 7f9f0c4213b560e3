/*
 * Trigger is a group resource with active, triggered and inactivity flags, a timeout, an expiry
 * date, settings, an owning screen and a list of related triggers.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    public class Trigger : GroupResource
    { 
        [Patchable]
        public bool IsActive { get; set; }

        [Patchable]
        public bool IsTriggered { get; set; }

        [Patchable]
        public TimeSpan Timeout { get; set; }

        [Patchable]
        public DateTimeOffset ExpireDate { get; set; }

        [Patchable]
        public bool IsLocalPlayerTrigger { get; set; }

        public BaseSettings Settings { get; set; }

        /// <summary>
        /// Holds other Trigger objects; it is null until assigned, since no constructor creates it.
        /// </summary>
        public List<Trigger> ScreenTriggers { get; set; }

        public Screen Screen { get; set; }

        public bool IsInactivity { get; set; }

        public Trigger()
        {

        }

        public Trigger(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Sets only Id and IsActive; every other member keeps its default.
        /// </summary>
        public Trigger(int id, bool isActive) 
        {
            Id = id;
            IsActive = isActive;
        }
    }
}
