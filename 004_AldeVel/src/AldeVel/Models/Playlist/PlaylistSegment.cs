/*
 * PlaylistSegment is a time window holding one PlaylistLayer per layer active in it. Segments sort
 * by start time through IComparable, and HasNoMediaBookings tells whether any layer in the window
 * carries bookings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using AldeVel.Models.Base;

namespace AldeVel.Models.Playlist
{
    public class PlaylistSegment : Entity, IComparable<PlaylistSegment>
    {
        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }

        public List<PlaylistLayer> PlaylistLayers { get; set; }

        /// <summary>
        /// Leaves PlaylistLayers null, unlike the two-argument constructor.
        /// </summary>
        public PlaylistSegment()
        {
        }

        public PlaylistSegment(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
            PlaylistLayers = new List<PlaylistLayer>();
        }

        /// <summary>
        /// Returns false at the first layer whose list is non-empty; with no layers at all it
        /// returns true. Example: layers holding 0 and 2 bookings give false.
        /// </summary>
        public bool HasNoMediaBookings()
        {
            foreach (var layer in PlaylistLayers)
            {
                if (layer.MediaBookings.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Orders by StartTime alone, so two segments with equal starts compare as 0 whatever their
        /// end times.
        /// </summary>
        public int CompareTo(PlaylistSegment other)
        {
            return StartTime.CompareTo(other.StartTime);
        }
    }
}
