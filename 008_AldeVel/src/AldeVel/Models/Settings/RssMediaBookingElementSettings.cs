/*
 * Typed views of the RSS element settings, each stored as text under its own name. The integer
 * getters call Int32.Parse directly, so stored text that is not an integer throws FormatException.
 * RefreshInterval is the only getter that catches parse errors. All properties are left out of
 * serialization and persist only through Settings.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    public class RssMediaBookingElementSettings : MediaBookingElementSettings
    {
        [JsonIgnore, IgnoreDataMember]
        public int NumEntries
        {
            // The fallback argument is "5". For example, a stored "12" gives 12 entries, while
            // "abc" throws.
            get { return Int32.Parse(Settings.GetValue("NumEntries", "", 5.ToString())); }
            set { Settings.SetValue("NumEntries", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public int EntryDuration
        {
            get { return Int32.Parse(Settings.GetValue("EntryDuration", "", 5.ToString())); }
            set { Settings.SetValue("EntryDuration", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public int FontSize
        {
            // The fallback argument is "40". NumEntries, EntryDuration and AnimationMode use the
            // same pattern with 5, 5 and 0.
            get { return Int32.Parse(Settings.GetValue("FontSize", "", 40.ToString())); }
            set { Settings.SetValue("FontSize", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string HeaderColor
        {
            // Colors are six-digit hex text: white for the header and black for the background by
            // default. They are not validated.
            get { return Settings.GetValue("HeaderColor", "", "FFFFFF"); }
            set { Settings.SetValue("HeaderColor", value); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string BackgroundColor
        {
            get { return Settings.GetValue("BackgroundColor", "", "000000"); }
            set { Settings.SetValue("BackgroundColor", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public int AnimationMode
        {
            get { return Int32.Parse(Settings.GetValue("AnimationMode", "", 0.ToString())); }
            set { Settings.SetValue("AnimationMode", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public TimeSpan RefreshInterval
        {
            get
            {
                // Passes 30 minutes as the fallback argument and also returns 30 minutes if
                // parsing throws. For example, "garbage" gives 00:30:00.
                try { return TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(0, 30, 0).ToString(), "timespan")); }
                catch (Exception) { return new TimeSpan(0, 30, 0); }
            }
            set { Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan"); }
        }
    }
}
