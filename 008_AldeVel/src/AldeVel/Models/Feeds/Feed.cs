/*
 * Group-linked resource for a feed: a list of entries, RSS and podcast URLs, a last-update time,
 * settings, a data source and a feed type string. Every constructor starts Data as an empty list.
 * Only the six-argument constructor also fills in the name, description, update time and URLs.
 */
using System;
using System.Collections.Generic;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Feeds
{
	public class Feed : GroupResource
    {
		public Feed() 
		{
			Data = new List<FeedEntry>();
		}

		public Feed(int id)
		{
			Id = id;
			Data = new List<FeedEntry>();
		}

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

        public List<FeedEntry> Data { get; set; }

		public string RssUrl { get; set; }

		public string PodcastUrl { get; set; }

		public DateTimeOffset Updated { get; set; }

        [Updatable]
        public BaseSettings Settings { get; set; }

		public DataSource DataSource { get; set; }

		public string FeedType { get; set; }
    }
}
