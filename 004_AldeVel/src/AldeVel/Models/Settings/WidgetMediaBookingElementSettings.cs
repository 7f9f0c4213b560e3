/*
 * Typed view over a widget element's string settings: snapshot time, slide duration and count,
 * refresh interval and playback mode, each kept out of serialized output.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace AldeVel.Models.Settings
{
    public class WidgetMediaBookingElementSettings : MediaBookingElementSettings
    {
        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan SnapshotTime
        {
            get
            {
                // No catch here: text that TimeSpan.Parse rejects throws to the caller. The text
                // passed for an unset key is "00:00:00".
                var value = Settings.GetValue("SnapshotTime", "", new TimeSpan(0, 0, 0).ToString());
                return TimeSpan.Parse(value);
            }
            set { Settings.SetValue("SnapshotTime", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan SlideDuration
        {
            get
            {
                var value = Settings.GetValue("SlideDuration", "", new TimeSpan(0, 0, 10).ToString());
                // Text with a colon parses as a TimeSpan, while plain digits count as
                // milliseconds, so "5000" gives five seconds. The setter always writes the colon
                // form, such as "00:00:10".
                if (value.Contains(":"))
                    return TimeSpan.Parse(value);
                else
                    return new TimeSpan(0, 0, 0, 0, int.Parse(value));
 
            }
            set { Settings.SetValue("SlideDuration", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int SlideCount
        {
            get
            {
                // Int32.Parse throws on text that is not an integer; "1" is passed for an unset
                // key.
                return Int32.Parse(Settings.GetValue("SlideCount", "", "1"));
            }
            set { Settings.SetValue("SlideCount", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                try
                {
                    // Like the URL element's interval, but one hour ("01:00:00") both when unset
                    // and when parsing fails.
                    return TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(1, 0, 0).ToString(), typeName: "timespan"));
                }
                catch (Exception)
                {
                    return new TimeSpan(1, 0, 0);
                }
            }
            set { Settings.SetValue("RefreshInterval", value.ToString(), typeName: "timespan"); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public PlaybackModes PlaybackMode
        {
            get
            {
                try
                {
                    // Same number-or-name parsing as the URL element; an unset key gives the Auto
                    // name, and any failure gives Auto.
                    int numberval = 0;
                    var playbackMode = Settings.GetValue("PlaybackMode", "", PlaybackModes.Auto.ToString(), typeName: "playbackmode");
                    if (!int.TryParse(playbackMode, out numberval))
                    {
                        numberval = (int)Enum.Parse(typeof(PlaybackModes), playbackMode);
                    }
                    return (PlaybackModes)numberval;
                }
                catch
                {
                    return PlaybackModes.Auto;
                }
            }
            set
            {
                Settings.SetValue("PlaybackMode", value.ToString() ?? "", typeName: "playbackmode");
            }
        }
    }
}
