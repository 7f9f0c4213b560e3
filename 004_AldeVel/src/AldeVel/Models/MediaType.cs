/*
 * Entity describing a kind of media: its name, text, the file extensions it accepts and the
 * booking module it belongs to.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class MediaType : Entity
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Left null by the constructor, so readers must check before iterating.
        /// </summary>
        public List<MediaExtension> MediaExtensions { get; set; }

        public MediaBookingModules MediaBookingModule { get; set; }

        public string MediaCode { get; set; }

        public MediaType()
        {

        }
    }
}
