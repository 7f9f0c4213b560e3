/*
 * A time slice of a playlist, from StartTime to EndTime, that holds the layers playing in that
 * slice. Segments sort by start time through IComparable.
 */
using System;
using System.Collections.Generic;
using AldeVel.Models.Base;

namespace AldeVel.Models.Playlist
{
    public class PlaylistSegment : Entity ,IComparable<PlaylistSegment>
    {
        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public List<PlaylistLayer> PlaylistLayers { get; set; }

        public PlaylistSegment()
        {
        }

        public PlaylistSegment(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.PlaylistLayers = new List<PlaylistLayer>();
        }

        /// <summary>
        /// Needs PlaylistLayers and each layer's MediaBookings to be non-null. Returns true when
        /// every layer has no bookings, and also when there are no layers at all. For example,
        /// layers with 0 and 3 bookings give false.
        /// </summary>
        public bool HasNoMediaBookings()
        {
            foreach (var playlistLayer in this.PlaylistLayers)
            {
                if (playlistLayer.MediaBookings.Count > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares StartTime only, so EndTime and layers are ignored, and two segments with equal
        /// starts compare as 0.
        /// </summary>
        public int CompareTo(PlaylistSegment other)
        {
            var returnValue = this.StartTime.CompareTo(other.StartTime);
            return returnValue;
        }
    }
}
