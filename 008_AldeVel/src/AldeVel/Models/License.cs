/*
 * Resource holding license counts (total, used, free, reserved and balance) plus license type and
 * player type strings. The full constructor stores each count exactly as given and does not check
 * that the counts agree with each other. It never sets Balance, which stays 0 until assigned.
 */
using AldeVel.Attributes;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class License : Resource
    {
        public License() { }

        public License(string name, string description, int totalCount, int usedCount, int freeCount, string licenseType, string playerType, int ReservedCount)
        {
            Name = name;
            Description = description;
            TotalCount = totalCount;
            UsedCount = usedCount;
            FreeCount = freeCount;
			LicenseType = licenseType;
			this.PlayerType = playerType;
			this.ReservedCount = ReservedCount;
        }

		
        public int TotalCount { get; set; }
        public int UsedCount { get; set; }
        public int FreeCount { get; set; }
        public int Balance { get; set; }
        public string LicenseType { get; set; }
        public string PlayerType { get; set; }

		public int ReservedCount { get; set; }
    }
}
