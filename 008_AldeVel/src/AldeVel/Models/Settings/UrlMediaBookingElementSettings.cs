/*
 * Typed accessors for a URL element: sample size, login page and login field ids, credentials,
 * refresh interval, playback mode, snapshot delay and program, and a clip rectangle. Each one
 * reads and writes a named value in Settings and passes a type tag such as "int", "password" or
 * "timespan". Defaults and error handling differ from one property to the next, so each is noted
 * below.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    public class UrlMediaBookingElementSettings : MediaBookingElementSettings
    {
        [JsonIgnore, IgnoreDataMember]
        public int SampleWidth
        {
            // Has no catch, so Int32.Parse throws on non-numeric text. The fallback argument is
            // "0". SampleHeight works the same way.
            get { return Int32.Parse(Settings.GetValue("SampleWidth", "", 0.ToString(), "int")); }
            set { Settings.SetValue("SampleWidth", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public int SampleHeight
        {
            get { return Int32.Parse(Settings.GetValue("SampleHeight", "", 0.ToString(), "int")); }
            set { Settings.SetValue("SampleHeight", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string LoginPage
        {
            get { return Settings.GetValue("LoginPage", "", "", "string"); }
            set { Settings.SetValue("LoginPage", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string Username
        {
            get { return Settings.GetValue("Username", "", "", "string"); }
            set { Settings.SetValue("Username", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string Password
        {
            // Unlike the plain string getters, reads with the type tag "password"; the fallback
            // argument is an empty string.
            get { return Settings.GetValue("Password", "", "", "password"); }
            set { Settings.SetValue("Password", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string UsernameElementId
        {
            get { return Settings.GetValue("UsernameElementId", "", "", "string"); }
            set { Settings.SetValue("UsernameElementId", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string PasswordElementId
        {
            get { return Settings.GetValue("PasswordElementId", "", "", "string"); }
            set { Settings.SetValue("PasswordElementId", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public TimeSpan RefreshInterval
        {
            get
            {
                // Returns 30 minutes both as the fallback argument and when parsing throws.
                try { return TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(0, 30, 0).ToString(), "timespan")); }
                catch (Exception) { return new TimeSpan(0, 30, 0); }
            }
            set { Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan"); }
        }

        [JsonIgnore, IgnoreDataMember]
        public PlaybackModes PlaybackMode
        {
            // Accepts a number or a member name. For example, "2" is cast to the mode with value
            // 2, and "Auto" is parsed by name. Numbers are cast without a range check. Any
            // exception, such as an unknown name, yields Auto. The setter writes the name, not the
            // number.
            get
            {
                try
                {
                    int i = 0;
                    string value = Settings.GetValue("PlaybackMode", "", 0.ToString(), "playbackmode");
                    if (!Int32.TryParse(value, out i))
                        i = (int)Enum.Parse(typeof(PlaybackModes), value);
                    return (PlaybackModes)i;
                }
                catch { return PlaybackModes.Auto; }
            }
            set { Settings.SetValue("PlaybackMode", value.ToString(), "", "playbackmode"); }
        }

        [JsonIgnore, IgnoreDataMember]
        public TimeSpan? SnapshotDelay
        {
            // Missing or empty text gives null. Text that fails to parse gives 10 minutes, not
            // null and not the 30-minute refresh fallback.
            get
            {
                try
                {
                    var value = Settings.GetValue("SnapshotDelay", "", "", "timespan");
                    if (!string.IsNullOrEmpty(value))
                        return TimeSpan.Parse(value);
                    return null;
                }
                catch (Exception) { return new TimeSpan(0, 10, 0); }
            }
            // A null value writes an empty string, then the second call writes value.ToString(),
            // which is also empty for a null TimeSpan?. Both calls store the same text. A non-null
            // value is written only by the second call.
            set
            {
                if (!value.HasValue)
                    Settings.SetValue("SnapshotDelay", "", "", "timespan");
                Settings.SetValue("SnapshotDelay", value.ToString(), "", "timespan");
            }
        }

        [JsonIgnore, IgnoreDataMember]
        public string SnapshotProgram
        {
            get { return Settings.GetValue("SnapshotProgram", "", "", "snapshotProgram"); }
            set { Settings.SetValue("SnapshotProgram", value.ToString()); }
        }

        /// <summary>
        /// Clip coordinates stay as strings, so an unset value reads as empty text rather than 0,
        /// even though the type tag is "int".
        /// </summary>
        [JsonIgnore, IgnoreDataMember]
        public string ClipRectX
        {
            get { return Settings.GetValue("ClipRectX", "", "", "int"); }
            set { Settings.SetValue("ClipRectX", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string ClipRectY
        {
            get { return Settings.GetValue("ClipRectY", "", "", "int"); }
            set { Settings.SetValue("ClipRectY", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string ClipRectWidth
        {
            get { return Settings.GetValue("ClipRectWidth", "", "", "int"); }
            set { Settings.SetValue("ClipRectWidth", value.ToString()); }
        }

        [JsonIgnore, IgnoreDataMember]
        public string ClipRectHeight
        {
            get { return Settings.GetValue("ClipRectHeight", "", "", "int"); }
            set { Settings.SetValue("ClipRectHeight", value.ToString()); }
        }
    }
}
