/*
 * ScreenStatus holds integer screen counts by state: offline, online, missing licences, recently
 * offline, inactive and total. All counts start at zero.
 */
using AldeVel.Models.Base;
namespace AldeVel.Models.Status
{
    public class ScreenStatus : Entity
    {
        public int Offline { get; set; }

        public int Online { get; set; }

        public int MissingLicenses { get; set; }

        public int RecentlyOffline { get; set; }

        /// <summary>
        /// Stored separately; nothing here checks it against the other counts.
        /// </summary>
        public int TotalCount { get; set; }

        public int Inactive { get; set; }

        public ScreenStatus()
        {
        }

     
    }
}
