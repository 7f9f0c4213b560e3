/*
 * Common fields of named resources: display text, site ownership, creation and modification times,
 * visibility and lock flags, sync links, a free property map and log events. No logic.
 */
using AldeVel.Attributes;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace AldeVel.Models.Base
{
    public abstract class Resource : Entity
    {
        /// <summary>
        /// Seven members here carry Patchable: Name, Description, Tags, ColorTag, IsHidden,
        /// IsLocked and IsPublic. None of them sets MappedName.
        /// </summary>
        [Patchable]
        public string Name { get; set; }

        [Patchable]
        public string Description { get; set; }

        [Patchable]
        public string Tags { get; set; }

        [Patchable]
        public string ColorTag { get; set; }

        public string Identifier { get; set; }

        public string OwnerSiteIdentifier { get; set; }

        public string OwnerSiteName{ get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public string CreateUser { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public string ThumbnailUrl { get; set; }

        [Patchable]
        public Boolean IsHidden { get; set; }

        [Patchable]
        public Boolean IsLocked { get; set; }

        public string SyncUrl { get; set; }

        public string SyncIdentifier { get; set; }

        [Patchable]
        public Boolean IsPublic { get; set; }

        /// <summary>
        /// Properties and Events stay null until assigned; no constructor creates them.
        /// </summary>
        public IDictionary<string, object> Properties { get; set; }

        public List<LogEvent> Events { get; set; }
    }
}
