/*
 * Holds a policy script and its settings as two strings, used by Automation.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;


namespace AldeVel.Models {
    public class Policy : Resource  {
        public string PolicyScript { get; set; }
        public string PolicySettings { get; set; }
    }
}
