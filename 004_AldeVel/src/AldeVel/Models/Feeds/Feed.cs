/*
 * Feed resource in groups, with its own updatable settings, RSS and podcast links, a data source
 * and a logo image. Every constructor starts Data as an empty list, so entries can be added
 * straight away.
 */
using System;
using System.Collections.Generic;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using AldeVel.Attributes;

namespace AldeVel.Models.Feeds
{
    public class Feed : GroupResource
    {
        [Updatable]
        public BaseSettings Settings { get; set; }
        public List<FeedEntry> Data { get; set; }
        public String RssUrl { get; set; }
        public String PodcastUrl { get; set; }
        public DateTimeOffset Updated { get; set; }
        public DataSource DataSource { get; set; }
        public Media LogoImage { get; set; }
        public string FeedType { get; set; }
        public Feed()
        {
            Data = new List<FeedEntry>();
        }
        public Feed(int id)
        {
            Id = id;
            Data = new List<FeedEntry>();
        }
        /// <summary>
        /// Sets only the listed fields; Settings, DataSource, LogoImage, FeedType and Groups stay
        /// null.
        /// </summary>
        public Feed(int id, string name, string description, DateTimeOffset updated, string rssUrl, string podcastUrl)
        {
            Id = id;
            Name = name;
            Description = description;
            Updated = updated;
            Data = new List<FeedEntry>();
            RssUrl = rssUrl;
            PodcastUrl = podcastUrl;
        }

    }
}
