/*
 * Abstract base for most named models, adding text fields, owner-site fields, creation and
 * modification data, visibility and lock flags, and sync fields to Entity's Id. MaxLength
 * annotations cap string lengths. Patchable marks seven members: Name, Description, Tags,
 * ColorTag, IsHidden, IsLocked and IsPublic. Properties holds extra values by string key, and
 * Events holds related log records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using AldeVel.Attributes;

namespace AldeVel.Models.Base
{
    public abstract class Resource : Entity
    {
        [Patchable]
        [MaxLength(1000)]
        public string Name { get; set; }

        [Patchable]
        [MaxLength(2000)]
        public string Description { get; set; }

        /// <summary>
        /// All tags share this one string, so together they must fit within 255 characters.
        /// </summary>
        [MaxLength(255)]
        [Patchable]
        public string Tags { get; set; }

        [MaxLength(8)]
        [Patchable]       
        public string ColorTag { get; set; }

        /// <summary>
        /// Identifier is a string of up to 64 characters kept separately from the integer Id
        /// inherited from Entity.
        /// </summary>
        [MaxLength(64)]
        public string Identifier { get; set; }

        [MaxLength(64)]
        public string OwnerSiteIdentifier { get; set; }

        [MaxLength(256)]
        public string OwnerSiteName { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        [MaxLength(128)]
        public string CreateUser { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }
        public string ThumbnailUrl { get; set; }        

        [Patchable]
        public bool IsHidden { get; set; }

        [Patchable]
        public bool IsLocked { get; set; }

        [MaxLength(128)]
        public string SyncUrl { get; set; }

        [MaxLength(64)]
        public string SyncIdentifier { get; set; }

        [Patchable]
        public bool IsPublic { get; set; }

        public IDictionary<string, object> Properties { get; set; }

        public List<LogEvent> Events { get; set; }
    }
}
