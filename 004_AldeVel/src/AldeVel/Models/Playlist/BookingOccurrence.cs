/*
 * Flat record of one scheduled booking occurrence: its name, time span, priority, status, creator
 * and display details. The long constructor fills every property in one call.
 */
using System;

using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models.Playlist
{
    public class BookingOccurrence : Entity
    {
        public string Name { get; set; }

        public bool IsRecurring { get; set; }

        public BookingPriority Priority { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public bool ReadOnly { get; set; }

        public string Description { get; set; }

        public string NameExtra { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public BookingStatus Status { get; set; }
        
        public ResourceTypes BookingType { get; set; }

        public string ColorTag { get; set; }

        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// Held as a single string rather than a list; this class does not split or check it.
        /// </summary>
        public string LayerIds { get; set; }

        public BookingOccurrence()
        {
        }

        /// <summary>
        /// Parameter order differs from property order: bookingStatus comes before extraName,
        /// extraName fills NameExtra, isReadOnlyBooking fills ReadOnly, and bookingType comes last.
        /// Callers passing positional arguments must follow this signature, not the property
        /// layout. StartTime and EndTime are stored without checking that start comes before end.
        /// </summary>
        public BookingOccurrence (int id, string name, bool isRecurring, BookingPriority bookingPriority,
            DateTimeOffset start, DateTimeOffset end, bool isReadOnlyBooking, string description, BookingStatus bookingStatus,
            string extraName, DateTimeOffset createdDate, string createdBy, string colorTag, string thumbnailUrl, string layerIds, ResourceTypes bookingType)
        {
            Id = id;
            Name = name;
            IsRecurring = isRecurring;
            Priority = bookingPriority;
            StartTime = start;
            EndTime = end;
            ReadOnly = isReadOnlyBooking;
            Description = description;
            Status = bookingStatus;
            NameExtra = extraName;
            CreatedDate = createdDate;
            CreatedBy = createdBy;
            ColorTag = colorTag;
            ThumbnailUrl = thumbnailUrl;
            LayerIds = layerIds;
            BookingType = bookingType;
        }
    }
}
