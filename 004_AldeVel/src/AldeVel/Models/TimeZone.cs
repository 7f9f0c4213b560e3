/*
 * Entity holding a time zone code with its display and standard names.
 */
using Newtonsoft.Json;

using AldeVel.Models.Base;

namespace AldeVel.Models
{
    /// <summary>
    /// Inside this namespace the name TimeZone refers to this class rather than System.TimeZone.
    /// </summary>
    public class TimeZone : Entity
    {
        public string TimeZoneCode { get; set; }
        public string DisplayName { get; set; }
        public string StandardName { get; set; }
        public TimeZone()
        {

        }

        /// <summary>
        /// Copies the three names as given.
        /// </summary>
        public TimeZone(string timeZoneCode, string displayName, string standardName)
        {
            TimeZoneCode = timeZoneCode;
            DisplayName = displayName;
            StandardName = standardName;
        }
    }
}
