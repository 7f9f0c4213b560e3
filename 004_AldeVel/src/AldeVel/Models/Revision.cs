/*
 * Records one revision of a Booking with its creation time and the creating user as a plain
 * string.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using System;
using AldeVel.Attributes;
using System.Xml.Serialization;

namespace AldeVel.Models {
    public class Revision : Entity {
        [Patchable]
        public Booking Booking { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public string CreatedUser { get; set; }
    }
}
