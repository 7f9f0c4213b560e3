/*
 * Describes a data source: a module name and plugin, a sync frequency, an active flag, settings, a
 * media folder, a feed, a user with a password, an input data type and a service. None of the
 * constructors create any related object, so every reference property starts null until set.
 */
using AldeVel.Models.Base;
using System;
using AldeVel.Models.Common;
using AldeVel.Models.Feeds;
using AldeVel.Models.Settings;
using AldeVel.Attributes;
using System.Xml.Serialization;

namespace AldeVel.Models {
    public class DataSource : Resource {		
        public string Module { get; set; }
        [Patchable]
        public TimeSpan SynchFrequency { get; set; }
        [Patchable]
        public bool IsActive { get; set; }
        public bool UpdateOnlySettingsMode { get; set; }
        public BaseSettings Settings { get; set; }
        public MediaFolder MediaLibraryFolder { get; set; }
        public Feed Feed { get; set; }
        [Changable]
        public User User { get; set; }
        [Patchable]
        public string UserPassword { get; set; }
        [Patchable]
        public InputDataTypes DataType { get; set; }
        [Changable]
        public Service Service { get; set; }
        public ServicePlugin Plugin { get; set; }

        public DataSource(){}
        public DataSource(int id) {
            Id = id;
        }

        public DataSource(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
