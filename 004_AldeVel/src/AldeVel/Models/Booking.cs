/*
 * Describes a booking: when it runs (start and end instants, recurring start and end TimeSpans, a
 * cron flag and limit, a repeat count and a duration), what it plays (layers or tag filters plus
 * media bookings), and its status, priority and revision list. The three constructors create
 * different sets of lists, so which collections may be null depends on how the instance was built.
 */
using AldeVel.Models.Base;
using System;
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;
using AldeVel.Attributes;

namespace AldeVel.Models {
    public class Booking : Resource {
        [Patchable]
        public BookingStatus Status { get; set; }
        [Patchable]
        public BookingPriority Priority { get; set; }
        [Patchable]
        public DateTimeOffset StartTime { get; set; }
        [Patchable]
        public DateTimeOffset EndTime { get; set; }
        [Patchable]
        public bool IsCronInterval { get; set; }
        [Patchable]
        public string CronLimit { get; set; }
        [Patchable]
        public int RepeatCount { get; set; }
        [Patchable]
        public int ContentCount { get; set; }
        [Patchable]
        public TimeSpan Duration { get; set; }
        [Patchable]
        public bool IsPermanent { get; set; }
        [Patchable]
        public TimeSpan RecurringStartTime { get; set; }
        [Patchable]
        public TimeSpan RecurringEndTime { get; set; }
        [Updatable]
        public List<Layer> Layers { get; set; }
        [Updatable]
        public List<TagFilter> TagFilters { get; set; }
        [Patchable]
        public ResourceTypes BookingType { get; set; }
        [Updatable]
        public List<MediaBooking> MediaBookings { get; set; }
        public bool IsFavorite { get; set; }
        public Media BookingEffectMedia { get; set; }
        [Updatable]
        public BaseSettings Settings { get; set; }
        /// <summary>
        /// Each Revision points back to a Booking; this class does not keep IsCurrentRevision or
        /// IsReadOnly in step with this list.
        /// </summary>
        public List<Revision> Revisions { get; set; }
        public bool IsCurrentRevision { get; set; }
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Creates all four lists empty so Add calls work at once; every other field keeps its
        /// default, e.g. StartTime is DateTimeOffset.MinValue and the enums hold value 0.
        /// </summary>
        public Booking() {
            MediaBookings = new List<MediaBooking>();
            Layers = new List<Layer>();
            Revisions = new List<Revision>();
            TagFilters = new List<TagFilter>();
        }

        /// <summary>
        /// Content is given as layers; TagFilters starts as a new empty list and Revisions stays
        /// null. The layers and mediaBookings lists are stored by reference, so later changes the
        /// caller makes show up here. A bare null for the eighth argument matches both overloads
        /// and needs a cast.
        /// </summary>
        public Booking(string name, BookingPriority priority, DateTimeOffset startTime, DateTimeOffset endTime, bool isCronInterval, TimeSpan recurringStartTime, TimeSpan recurringEndTime, List<Layer> layers, List<MediaBooking> mediaBookings, BookingStatus status, string cronLimit, int repeatCount, TimeSpan duration, ResourceTypes bookingType) {
            Name = name;
            Priority = priority;
            StartTime = startTime;
            EndTime = endTime;
            IsCronInterval = isCronInterval;
            RecurringStartTime = recurringStartTime;
            RecurringEndTime = recurringEndTime;
            Layers = layers;
            MediaBookings = mediaBookings;
            Status = status;
            CronLimit = cronLimit;
            RepeatCount = repeatCount;
            Duration = duration;
            TagFilters = new List<TagFilter>();
            BookingType = bookingType;
        }

        /// <summary>
        /// Takes tag filters instead of layers; here both Layers and Revisions stay null, so
        /// readers of Layers must handle null.
        /// </summary>
        public Booking(string name, BookingPriority priority, DateTimeOffset startTime, DateTimeOffset endTime, bool isCronInterval, TimeSpan recurringStartTime, TimeSpan recurringEndTime, List<TagFilter> tagfilters, List<MediaBooking> mediaBookings, BookingStatus status, string cronLimit, int repeatCount, TimeSpan duration, ResourceTypes bookingType) {
            Name = name;
            Priority = priority;
            StartTime = startTime;
            EndTime = endTime;
            IsCronInterval = isCronInterval;
            RecurringStartTime = recurringStartTime;
            RecurringEndTime = recurringEndTime;
            TagFilters = tagfilters;
            MediaBookings = mediaBookings;
            Status = status;
            CronLimit = cronLimit;
            RepeatCount = repeatCount;
            Duration = duration;
            BookingType = bookingType;
        }
    }
}
