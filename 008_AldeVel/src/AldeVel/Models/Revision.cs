/*
 * Entity linking one Booking to the time and the user name recorded when the revision was created.
 */
using System;
using AldeVel.Models.Base;
using AldeVel.Attributes;

namespace AldeVel.Models
{
    public class Revision : Entity
    {
        [Patchable]
        public Booking Booking { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public string CreatedUser { get; set; }
    }
}
