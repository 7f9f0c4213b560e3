/*
 * Resource for a group that holds users, screens, layers, triggers, feeds and tag filters, and
 * that links to other groups through MemberOf and Members. Path stores its place as text and
 * TreeLevel as a number. LDAPName and AddNewUsers are patchable, while the content lists are
 * marked Updatable.
 */
using System.Collections.Generic;
using AldeVel.Models.Base;
using AldeVel.Attributes;

namespace AldeVel.Models
{
    public class Group : Resource
    {
        public string Path { get; set; }

		public int TreeLevel { get; set; }

		public GroupTypes Type { get; set; }

        [Patchable]
        public string LDAPName { get; set; }

        [Patchable]
        public bool AddNewUsers { get; set; }

        [Updatable]
        public List<User> Users { get; set; }

        [Updatable]
        public List<Screen> Screens { get; set; }

        [Updatable]
        public List<Layer> Layers { get; set; }

        [Updatable]
        public List<Trigger> Triggers { get; set; }

        [Updatable]
        public List<Feeds.Feed> Feeds { get; set; }

        [Updatable]
        public List<TagFilter> TagFilters { get; set; }

		/// <summary>
		/// These two lists carry no Updatable mark, unlike the content lists above.
		/// </summary>
		public List<Group> MemberOf { get; set; }
		public List<Group> Members { get; set; }

        /// <summary>
        /// Both constructors start every list empty except Triggers and Feeds, which stay null, so
        /// code that reads those two must handle null.
        /// </summary>
        public Group()
        {
            Users = new List<User>();
            Screens = new List<Screen>();
            Layers = new List<Layer>();
            MemberOf = new List<Group>();
            Members = new List<Group>();
            TagFilters = new List<TagFilter>();
        }

        public Group(int id)
        {
            Id = id;
            Users = new List<User>();
            Screens = new List<Screen>();
            Layers = new List<Layer>();
            MemberOf = new List<Group>();
            Members = new List<Group>();
            TagFilters = new List<TagFilter>();
        }
    }
}
