/*
 * A trigger is a group resource with active and triggered flags, a timeout, an expiry date and a
 * local-player flag, each marked Patchable. It also has settings, a list of screen triggers and a
 * screen. The constructors set nothing, only the Id, or the Id and IsActive. ScreenTriggers is
 * left null.
 */
using System;
using System.Collections.Generic;
using AldeVel.Attributes;

namespace AldeVel.Models
{
    public class Trigger : Base.GroupResource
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

        public Settings.BaseSettings Settings { get; set; }

        public List<Trigger> ScreenTriggers { get; set; }

        public Screen Screen { get; set; }

        public Trigger()
            : base()
        {
        }

        public Trigger(int id)
            : base()
        {
            this.Id = id;
        }

        public Trigger(int id, bool isActive)
            : base()
        {
            this.Id = id;
            this.IsActive = isActive;
        }
    }
}
