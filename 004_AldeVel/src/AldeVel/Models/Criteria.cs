/*
 * Names an item resource type and carries a criteria script with its settings, both plain strings,
 * for use by Automation.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;


namespace AldeVel.Models {
    public class Criteria : Resource  {
        public ResourceTypes ItemType { get; set; }
        public string CriteriaScript { get; set; }
        public string CriteriaSettings { get; set; }
    }
}
