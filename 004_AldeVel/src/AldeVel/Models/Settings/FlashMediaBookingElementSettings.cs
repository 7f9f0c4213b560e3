/*
 * Media element settings that add a refresh interval, defaulting to 30 minutes, and a playback
 * mode. Both getters fall back to their defaults when the stored text cannot be parsed.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using AldeVel.Models.Settings;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public class FlashMediaBookingElementSettings : MediaBookingElementSettings
    {

        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                try
                {
                    // The default is written as "00:30:00" with the type tag "timespan"; any text
                    // TimeSpan.Parse rejects yields 30 minutes.
                    return TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(0, 30, 0).ToString(), "timespan"));
                }
                catch (Exception)
                {
                    return new TimeSpan(0, 30, 0);
                }
            }
            set
            {
                Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan");
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public PlaybackModes PlaybackMode
        {
            get
            {
                try
                {
                    int mode = 0;
                    // Accepts either integer text such as "1", which is cast straight to the enum,
                    // or a member name such as the default "Auto". The setter writes names, and
                    // anything else reads as Auto.
                    var settingsValue = Settings.GetValue("PlaybackMode", "", PlaybackModes.Auto.ToString(), "playbackmode");
                    if (!Int32.TryParse(settingsValue, out mode))
                    {
                        mode = (int)Enum.Parse(typeof(PlaybackModes), settingsValue);
                    }
                    return (PlaybackModes)mode;
                }
                catch
                {
                    return PlaybackModes.Auto;
                }
            }
            set
            {
                Settings.SetValue("PlaybackMode", value.ToString(), "", "playbackmode");
            }
        }

    }

}
