/*
 * Group is a tree-shaped resource that gathers users, screens, layers, triggers, feeds, tag
 * filters and screen layouts, and can nest inside other groups through MemberOf and Members.
 * Properties carry Patchable or Updatable markers that other code reads; Path, TreeLevel and Type
 * are left unmarked. Both constructors create the same set of lists up front, so callers can add
 * to them at once.
 */
using System.Collections.Generic;

using AldeVel.Attributes;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class Group : Resource
    {
        [Patchable]
        public string LDAPName { get; set; }

        [Patchable]
        public string AzureGroupId { get; set; }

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

        [Updatable]
        public List<ScreenLayout> ScreenLayouts { get; set; }
        /// <summary>
        /// Path and TreeLevel are plain stored values; nothing here derives them from MemberOf.
        /// </summary>
        public string Path { get; set; }

        public int TreeLevel { get; set; }

        public GroupTypes Type { get; set; }

        [Patchable]
        public bool AddNewUsers { get; set; }
        [Patchable]
        public bool SendPlayerStatusEmail { get; set; }

        /// <summary>
        /// MemberOf and Members hold the two directions of nesting, and this class does nothing to
        /// keep them mirrored.
        /// </summary>
        public List<Group> MemberOf { get; set; }

        public List<Group> Members { get; set; }

        public Group()
        {
            // Triggers and Feeds are not created by either constructor, so they stay null until
            // assigned.
            Users = new List<User>();
            Screens = new List<Screen>();
            Layers = new List<Layer>();
            MemberOf = new List<Group>();
            Members = new List<Group>();
            TagFilters = new List<TagFilter>();
            ScreenLayouts = new List<ScreenLayout>();
        }

        /// <summary>
        /// Does the same list setup as the parameterless constructor plus the Id, so any new list
        /// added to one constructor must be added to the other too.
        /// </summary>
        public Group(int id)
        {
            Id = id;
            Users = new List<User>();
            Screens = new List<Screen>();
            Layers = new List<Layer>();
            MemberOf = new List<Group>();
            Members = new List<Group>();
            TagFilters = new List<TagFilter>();
            ScreenLayouts = new List<ScreenLayout>();
        }
    }
}
