/*
 * A Device subclass that adds a reference to one User.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Common;
using AldeVel.Models.Profiles;
using AldeVel.Models.Settings;


namespace AldeVel.Models {
    public class MobileApp : Device {	
		public User User { get; set; }
	}
}
