/*
 * Holds license counts for one license, player and screen type: total, used, free, reserved and
 * balance, each stored as given rather than derived from the others.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models {
    public class License : Resource {
        public int TotalCount { get; set; }
        public int UsedCount { get; set; }
        public int FreeCount { get; set; }
        public int Balance { get; set; }
        public string LicenseType { get; set; }
        public string PlayerType { get; set; }
        public string ScreenType { get; set; }
        public int ReservedCount { get; set; }

        public License() { }

        /// <summary>
        /// The parameter ReservedCount shares the property's name, so this. is needed; without it
        /// the parameter would be assigned to itself and the property would stay 0. Balance is not
        /// set here.
        /// </summary>
        public License(string name, string description, int totalCount, int usedCount, int freeCount, string licenseType, string playerType, string screenType, int ReservedCount) {
            Name = name;
            Description = description;
            TotalCount = totalCount;
            UsedCount = usedCount;
            FreeCount = freeCount;
            LicenseType = licenseType;
            this.PlayerType = playerType;
            this.ScreenType = screenType;
            this.ReservedCount = ReservedCount;
        }
    }
}
