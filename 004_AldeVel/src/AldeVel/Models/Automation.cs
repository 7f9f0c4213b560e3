/*
 * Combines an active flag with a Criteria and a Policy, each of which carries its own script, into
 * one automation resource.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Playlist;
using AldeVel.Models.Settings;

namespace AldeVel.Models {
    public class Automation : Resource  {
		public bool IsActive { get; set; }
        public Criteria Criteria { get; set; }
        public Policy Policy { get; set; }
    }
}
