/*
 * Resource for one feed item with a reference back to its Feed, a date and a Media reference; the
 * constructors set only Id, name, description and date.
 */
using System;
using AldeVel.Models.Base;

namespace AldeVel.Models.Feeds
{
	public class FeedEntry : Resource
	{
		public FeedEntry() { }

		public FeedEntry(int id)
		{
			Id = id;
		}

		public FeedEntry(int id, string name, string description, DateTimeOffset date)
		{
			Id = id;
			Name = name;
			Description = description;
			Date = date;
		}

		public Feed Feed { get; set; }
		public DateTimeOffset Date { get; set; }

	    public Media Media { get; set; }
	}
}
