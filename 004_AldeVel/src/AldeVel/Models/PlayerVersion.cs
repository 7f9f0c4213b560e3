/*
 * Resource recording one released player version, its key, whether it is active and the media item
 * that holds it.
 */
using Newtonsoft.Json;

using AldeVel.Attributes;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class PlayerVersion : Resource
    {
        [Patchable]
        public string Version { get; set; }

        [Patchable]
        public string VersionKey { get; set; }

        /// <summary>
        /// Typed with the PlayerTypes enum, not with the PlayerType entity in this namespace.
        /// </summary>
        public PlayerTypes PlayerType { get; set; }

        [Patchable]
        public bool IsActive { get; set; }

        public Media Media { get; set; }

        public PlayerVersion()
        {

        }

    }
}
