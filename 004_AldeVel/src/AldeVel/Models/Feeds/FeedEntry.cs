/*
 * One entry of a feed: its status, date, optional schedule window, attached media and private
 * labels. Each constructor creates an empty PrivateLabels list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Feeds
{
    public class FeedEntry : Resource, ILabelResource
    {
        public FeedEntryStatus Status { get; set; }

        public Boolean Schedule { get; set; }

        public Feed Feed { get; set; }

        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// Nullable, yet the full constructor takes non-null times, so entries built with it always
        /// have both StartTime and EndTime set.
        /// </summary>
        public DateTimeOffset? StartTime { get; set; } // for scheduling

        public DateTimeOffset? EndTime { get; set; } // for scheduling

        public Media Media { get; set; }

        public List<String> PrivateLabels { get; set; }

        public FeedEntry()
        {
            PrivateLabels = new List<String>();
        }

        public FeedEntry(int id)
        {
            Id = id;
            PrivateLabels = new List<String>();
        }

        /// <summary>
        /// Feed and Media are not set here and stay null.
        /// </summary>
        public FeedEntry(int id, string name, string description, DateTimeOffset date, DateTimeOffset startTime, DateTimeOffset endTime, FeedEntryStatus status, Boolean schedule)
        {
            Id = id;
            Name = name;
            Description = description;
            Date = date;
            StartTime = startTime;
            EndTime = endTime;
            Status = status;
            Schedule = schedule;
            PrivateLabels = new List<String>();
        }
    }
}
