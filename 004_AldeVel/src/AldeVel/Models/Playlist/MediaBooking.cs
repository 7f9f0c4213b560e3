using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Playlist
{
    /// <summary>
    /// Resource grouping an ordered list of media booking elements under one media type with a
    /// total duration.
    /// </summary>
    public class MediaBooking : Resource
    {
        public MediaTypes MediaType { get; set; }

        /// <summary>
        /// Stored as given; nothing here adds up the element durations to produce it.
        /// </summary>
        public TimeSpan TotalDuration { get; set; }

        [Updatable]
        public List<MediaBookingElement> MediaBookingElements { get; set; }

        public MediaBooking()
        {
            // Only the parameterless constructor creates an empty list.
            MediaBookingElements = new List<MediaBookingElement>();
        }

        /// <summary>
        /// The given list reference is stored as is, so a null argument leaves MediaBookingElements
        /// null and later changes to the caller's list show up here.
        /// </summary>
        public MediaBooking(int id, string name, TimeSpan totalDuration,
            List<MediaBookingElement> mediaBookingElements, MediaTypes mediaType)
        {
            Id = id;
            Name = name;
            TotalDuration = totalDuration;
            MediaBookingElements = mediaBookingElements;
            MediaType = mediaType;
        }
    }
}
