/*
 * Booking model combining a time window, status, priority, recurrence and cron fields, a repeat
 * count, a duration, target layers or tag filters, media bookings, settings and a list of
 * revisions. Scalar fields are marked Patchable; the lists and Settings are marked Updatable. Of
 * the three constructors, the parameterless one starts all four lists empty. The other two take
 * the same fourteen arguments and differ only in whether the eighth is a layer list or a tag
 * filter list.
 */
using System;
using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using AldeVel.Models.Playlist;

namespace AldeVel.Models
{
    public class Booking : Resource
    {
        /// <summary>
        /// Starts MediaBookings, Layers, Revisions and TagFilters as empty lists so callers can add
        /// to them at once.
        /// </summary>
        public Booking()
        {
			MediaBookings = new List<MediaBooking>();
			Layers = new List<Layer>();
            Revisions = new List<Revision>();
            TagFilters = new List<TagFilter>();
        }

        /// <summary>
        /// Takes the target layers. TagFilters becomes a new empty list, but Revisions is not set
        /// and stays null. The given lists are stored by reference, so later changes to them show
        /// up in this booking.
        /// </summary>
        public Booking(string name, BookingPriority priority, DateTimeOffset startTime, DateTimeOffset endTime, bool isCronInterval, TimeSpan recurringStartTime, TimeSpan recurringEndTime, List<Layer> layers, List<MediaBooking> mediaBookings, BookingStatus status, string cronLimit, int repeatCount, TimeSpan duration, ResourceTypes bookingType)
        {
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
        /// Takes tag filters instead of layers, so Layers and Revisions stay null after this
        /// constructor runs. A call passing a literal null as the eighth argument fits both this
        /// overload and the layer one, and will not compile without a cast.
        /// </summary>
        public Booking(string name, BookingPriority priority, DateTimeOffset startTime, DateTimeOffset endTime, bool isCronInterval, TimeSpan recurringStartTime, TimeSpan recurringEndTime, List<TagFilter> tagfilters, List<MediaBooking> mediaBookings, BookingStatus status, string cronLimit, int repeatCount, TimeSpan duration, ResourceTypes bookingType)
        {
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

		/// <summary>
		/// IsFavorite and BookingEffectMedia carry neither Patchable nor Updatable, unlike the
		/// members around them.
		/// </summary>
		public bool IsFavorite { get; set; }

	    public Media BookingEffectMedia { get; set; }

        [Updatable]
        public BaseSettings Settings { get; set; }

        public List<Revision> Revisions { get; set; }

        public bool IsCurrentRevision { get; set; }
    }
}
