/*
 * Describes a media type by name, description, extension list, booking module and code. The
 * constructor leaves MediaExtensions null.
 */
using System.Collections.Generic;

namespace AldeVel.Models
{
    public class MediaType: Base.Entity
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public List<MediaExtension> MediaExtensions { get; set; }

        public MediaBookingModules MediaBookingModule { get; set; }

        public string MediaCode { get; set; }

        public MediaType()
        {           
        }
    }
}
