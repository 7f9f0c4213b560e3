/*
 * Resource describing an input source: a module name, a sync interval, an active flag, settings, a
 * linked media folder and feed, a user and password, an input data type and a service. The id
 * constructors set only Id, and Name as well in the two-argument form; every other member keeps
 * its default.
 */
using System;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Feeds;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{

    public class DataSource : Resource
    {
        public DataSource() { }

        public DataSource(int id)
        {
            Id = id;
        }

        public DataSource(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Module { get; set; }

        [Patchable]
        public TimeSpan SynchFrequency { get; set; }

        [Patchable]
        public bool IsActive { get; set; }


        public BaseSettings Settings { get; set; }
		
        public MediaFolder MediaLibraryFolder { get; set; }
        public Feed Feed { get; set; }

        /// <summary>
        /// User and Service are marked Changable, while the scalar fields beside them are marked
        /// Patchable.
        /// </summary>
        [Changable]
        public User User { get; set; }

        [Patchable]
        public string UserPassword { get; set; }

        [Patchable]
		public InputDataTypes DataType { get; set; }

        [Changable]
        public Service Service { get; set; }
    }
}
