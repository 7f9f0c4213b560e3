/*
 * Media element settings for a feed display: entry count and duration, font size, two colour
 * texts, an animation mode and a refresh interval. Numbers are stored as text and read with
 * Int32.Parse. Setters other than RefreshInterval pass no type tag, so their entries keep type
 * "string".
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
    public class RssMediaBookingElementSettings : MediaBookingElementSettings
    {

        public RssMediaBookingElementSettings()
        {
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int NumEntries
        {
            get
            {
                // Int32.Parse has no fallback here, unlike the TryParse getters in
                // BookingEffectSettings, so text such as "" or "five" makes the getter throw.
                return Int32.Parse(Settings.GetValue("NumEntries", "", 5.ToString()));
            }
            set
            {
                Settings.SetValue("NumEntries", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int EntryDuration
        {
            get
            {
                return Int32.Parse(Settings.GetValue("EntryDuration", "", 5.ToString()));
            }
            set
            {
                Settings.SetValue("EntryDuration", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int FontSize
        {
            get
            {
                return Int32.Parse(Settings.GetValue("FontSize", "", 40.ToString()));
            }
            set
            {
                Settings.SetValue("FontSize", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string HeaderColor
        {
            get
            {
                // The colour is kept as plain text; the default "FFFFFF" and any stored value are
                // returned without a format check.
                return Settings.GetValue("HeaderColor", "", "FFFFFF");
            }
            set
            {
                Settings.SetValue("HeaderColor", value);
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string BackgroundColor
        {
            get
            {
                return Settings.GetValue("BackgroundColor", "", "000000");
            }
            set
            {
                // value.ToString() on a string returns the same text, so for non-null text this
                // setter stores what it is given, just as HeaderColor's does.
                Settings.SetValue("BackgroundColor", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int AnimationMode
        {
            get
            {
                return Int32.Parse(Settings.GetValue("AnimationMode", "", 0.ToString()));
            }
            set
            {
                Settings.SetValue("AnimationMode", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                try
                {
                    // Uses the same scheme as the Flash element's interval: the default "00:30:00"
                    // is tagged "timespan", and unparsable text reads as 30 minutes.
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
    }

}
