/*
 * Typed accessors for a widget element's snapshot time, slide duration and count, refresh interval
 * and playback mode, all stored as text in Settings. Only RefreshInterval and PlaybackMode catch
 * parse errors. SnapshotTime, SlideDuration and SlideCount throw on text they cannot parse.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    public class WidgetMediaBookingElementSettings : MediaBookingElementSettings
    {
        [JsonIgnore, IgnoreDataMember]
        public TimeSpan SnapshotTime
        {
            // The fallback argument is 00:00:00. There is no catch, so bad text throws.
            get { return TimeSpan.Parse(Settings.GetValue("SnapshotTime", "", new TimeSpan(0, 0, 0).ToString())); }
            set { Settings.SetValue("SnapshotTime", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public TimeSpan SlideDuration
        {
            // Handles two stored forms. Text with a colon is parsed as a TimeSpan; for example,
            // "00:00:10" gives 10 seconds. Plain digits count as milliseconds, so "1500" gives 1.5
            // seconds. The setter always writes the colon form.
            get
            {
                var value = Settings.GetValue("SlideDuration", "", new TimeSpan(0, 0, 10).ToString());
                if(value.Contains(":"))
                    return TimeSpan.Parse(value);

                return new TimeSpan(0,0,0,0, Int32.Parse(value));
            }
            set { Settings.SetValue("SlideDuration", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public int SlideCount
        {
            // The fallback argument is "1". Non-numeric text throws.
            get { return Int32.Parse(Settings.GetValue("SlideCount", "", "1")); }
            set { Settings.SetValue("SlideCount", value.ToString()); }
        }       

        [JsonIgnore, IgnoreDataMember]
        public TimeSpan RefreshInterval
        {
            get
            {
                // Returns one hour both as the fallback argument and when parsing throws.
                try { return TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(1, 0, 0).ToString(), "timespan")); }
                catch (Exception) { return new TimeSpan(1, 0, 0); }
            }
            set { Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan"); }
        }

        [JsonIgnore, IgnoreDataMember]
        public PlaybackModes PlaybackMode
        {
            // Same number-or-name parsing as the URL element, except that the fallback argument is
            // the name "Auto" rather than "0". Any exception yields Auto.
            get { 
                try 
                {
                    int i = 0;
                    string value = Settings.GetValue("PlaybackMode", "", Convert.ToString(PlaybackModes.Auto), "playbackmode");
                    if (!Int32.TryParse(value, out i))
                        i = (int)Enum.Parse(typeof(PlaybackModes), value);
                    return (PlaybackModes)i;
                }
                catch { return PlaybackModes.Auto; }
            }
            set { Settings.SetValue("PlaybackMode", value.ToString(), "", "playbackmode"); }
        }
    }
}
