/*
 * A media booking is a resource with a media type, a total duration and an ordered list of
 * elements marked Updatable. TotalDuration is stored as given and is never computed from the
 * elements.
 */
using System;
using System.Collections.Generic;
using AldeVel.Attributes;

namespace AldeVel.Models.Playlist
{
    public class MediaBooking : Base.Resource
    {
        public MediaTypes MediaType { get; set; }

        public TimeSpan TotalDuration { get; set; }

        [Updatable]
        public List<MediaBookingElement> MediaBookingElements { get; set; }   

        public MediaBooking()
            : base()
        {
            MediaBookingElements = new List<MediaBookingElement>();
        }

        /// <summary>
        /// Stores the caller's list reference as it is, so a null argument leaves
        /// MediaBookingElements null, unlike the parameterless constructor.
        /// </summary>
        public MediaBooking(int id, string name, TimeSpan totalDuration, List<MediaBookingElement> mediaBookingElements, MediaTypes mediaType)
            :base()
        {
            Id = id;
            Name = name;
            TotalDuration = totalDuration;
            MediaBookingElements = mediaBookingElements;
            MediaType = mediaType;
        }
    }
}
