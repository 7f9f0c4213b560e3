/*
 * Time zone entity holding a code, a display name and a standard name, set together by the
 * three-argument constructor.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    /// <summary>
    /// contracts/test
    /// </summary> 
    public class TimeZone : Entity
    {
        public string TimeZoneCode { get; set; }
        public string DisplayName { get; set; }
        public string StandardName { get; set; }

        public TimeZone()
        {
        }

        public TimeZone(string timeZoneCode, string displayName, string standardName)
        {
            TimeZoneCode = timeZoneCode;
            DisplayName = displayName;
            StandardName = standardName;
        }
    }
}
