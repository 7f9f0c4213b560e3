/*
 * Typed view over a URL media element's string settings. Every property reads and writes a named
 * entry through the inherited Settings object, converting text to an int, TimeSpan or
 * PlaybackModes when read and back to text when written. JsonIgnore and IgnoreDataMember keep
 * these views out of JSON and data-contract output. Missing or unreadable values fall back to
 * fixed results, some by catching exceptions. Two selector getters fall back to an id key, turned
 * into a CSS id selector.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace AldeVel.Models.Settings
{
    public class UrlMediaBookingElementSettings : MediaBookingElementSettings
    {
        /// <summary>
        /// A call with no arguments binds to this constructor rather than the one with an optional
        /// parameter, so it never builds Settings from text.
        /// </summary>
        public UrlMediaBookingElementSettings()
        {
        }

        /// <summary>
        /// Builds Settings from the given text only when it is not null; otherwise Settings is left
        /// as the base type leaves it.
        /// </summary>
        public UrlMediaBookingElementSettings(string settings = null)
        {
            if (settings != null)
            {
                Settings = new BaseSettings(settings);
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int SampleWidth
        {
            get
            {
                // The result is whatever TryParse writes: the parsed number, or 0 for text that is
                // not an integer, such as an empty string.
                int width = 1920;
                int.TryParse(Settings.GetValue("SampleWidth", "", 0.ToString(), typeName: "int"), out width);
                return width;
            }
            set { Settings.SetValue("SampleWidth", value.ToString()); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public int SampleHeight
        {
            get
            {
                // Same rule as SampleWidth: text that is not an integer yields 0.
                int height = 1080;
                int.TryParse(Settings.GetValue("SampleHeight", "", 0.ToString(), typeName: "int"), out height);
                return height;
            }
            set { Settings.SetValue("SampleHeight", value.ToString()); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string LoginPage
        {
            get { return Settings.GetValue("LoginPage", "", "", typeName: "string"); }  
            // The string setters store an empty string when given null.
            set { Settings.SetValue("LoginPage", value ?? ""); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public string CustomInputCssSelector
        {
            get { return Settings.GetValue("CustomInputCssSelector", "", "", typeName: "string"); }
            set { Settings.SetValue("CustomInputCssSelector", value ?? ""); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public string CustomInputCssValue
        {
            get { return Settings.GetValue("CustomInputCssValue", "", "", typeName: "string"); }
            set { Settings.SetValue("CustomInputCssValue", value ?? ""); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public string Username
        {
            get { return Settings.GetValue("Username", "", "", typeName: "string"); }
            set { Settings.SetValue("Username", value ?? ""); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public string Password
        {
            get { return Settings.GetValue("Password", "", "", typeName: "password"); }
            set { Settings.SetValue("Password", value ?? ""); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public string UsernameElementCssSelector
        {
            get {
                // Prefers the stored selector. If that is empty, a non-empty UsernameElementId
                // becomes an id selector, so "login" gives "#login". With neither set, the empty
                // or null text is returned.
                var element = Settings.GetValue("UsernameElementCssSelector", "", "", typeName: "string");

                if(String.IsNullOrEmpty(element))
                {
                    var id = Settings.GetValue("UsernameElementId", "", "", "string", true);
                    if (!String.IsNullOrEmpty(id))
                    {
                        // fix id to css
                        element = $"#{id}";
                    }
                }
                return element;
                }
            set { Settings.SetValue("UsernameElementCssSelector", value ?? ""); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public string PasswordElementCssSelector
        {
            get {
                // Same fallback as the username selector, using PasswordElementId: "pw" gives
                // "#pw".
                var element = Settings.GetValue("PasswordElementCssSelector", "", "", typeName: "string");
                if (String.IsNullOrEmpty(element))
                {
                    var id = Settings.GetValue("PasswordElementId", "", "", "string", true);
                    if (!String.IsNullOrEmpty(id))
                    {
                        // fix id to css
                        element = $"#{id}";
                    }
                }
                return element;
            }
            set { Settings.SetValue("PasswordElementCssSelector", value ?? ""); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public string ButtonElementCssSelector
        {
            get { return Settings.GetValue("ButtonElementCssSelector", "", "", typeName: "string"); }
            set { Settings.SetValue("ButtonElementCssSelector", value ?? ""); }
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                try
                {
                    // Parses the stored text, so "00:05:00" gives five minutes. Anything
                    // TimeSpan.Parse rejects, including an empty string, gives 30 minutes, the
                    // same as the "00:30:00" passed for an unset key.
                    return TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(0, 30, 0).ToString(), typeName: "timespan"));
                }
                catch (Exception)
                {
                    return new TimeSpan(0, 30, 0);
                }
            }
            // Writes TimeSpan.ToString text such as "01:15:00", which the getter parses back.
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
                    // Accepts either a number or a member name. "2" is cast directly, and an
                    // integer with no matching member still casts without error. "Live" is parsed
                    // by name. Text that is neither, such as "", ends in Live. The text passed for
                    // an unset key is "1".
                    int numberval = 0;
                    var playbackMode =Settings.GetValue("PlaybackMode", "", "1", typeName: "playbackmode");
                    if(!int.TryParse(playbackMode, out numberval))
                    {
                        numberval = (int)Enum.Parse(typeof(PlaybackModes), playbackMode);
                    }
                    return (PlaybackModes)numberval;
                }
                catch
                {
                    return PlaybackModes.Live;
                }
            }
            set
            {
                // Stores the member name rather than the number, and the getter reads it back
                // through Enum.Parse.
                Settings.SetValue("PlaybackMode", value.ToString()??"", typeName: "playbackmode");
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan? SnapshotDelay
        {
            get 
            { 
                try 
                {
                    // Empty text means no delay and returns null; text that Parse rejects gives
                    // ten minutes rather than null.
                    var rawTime = Settings.GetValue("SnapshotDelay", "", "", typeName: "timespan");
                    if (!String.IsNullOrEmpty(rawTime))
                    {
                        return TimeSpan.Parse(rawTime);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return new TimeSpan(0, 10, 0);
                }
            }
            set 
            {
                // Nullable ToString on an empty value is "", so for null both writes store an
                // empty string, which the getter maps back to null.
                if (!value.HasValue)
                {
                    Settings.SetValue("SnapshotDelay", "", typeName: "timespan"); 
                }

                Settings.SetValue("SnapshotDelay", value.ToString(), typeName: "timespan");
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string SnapshotProgram
        {
            get { return Settings.GetValue("SnapshotProgram", "", "", typeName: "snapshotProgram"); }
            set { Settings.SetValue("SnapshotProgram", value ?? ""); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string ClipRectX
        {
            // The clip rectangle values stay raw strings and are not parsed here, though they are
            // read under the "int" type name; null is stored as empty.
            get { return Settings.GetValue("ClipRectX", "", "",typeName: "int"); }
            set { Settings.SetValue("ClipRectX", value ?? ""); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string ClipRectY
        {
            get { return Settings.GetValue("ClipRectY", "", "", typeName: "int"); }
            set { Settings.SetValue("ClipRectY", value ?? ""); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string ClipRectWidth
        {
            get { return Settings.GetValue("ClipRectWidth", "", "", typeName: "int"); }
            set { Settings.SetValue("ClipRectWidth", value ?? ""); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string ClipRectHeight
        {
            get { return Settings.GetValue("ClipRectHeight", "", "", typeName: "int"); }
            set { Settings.SetValue("ClipRectHeight", value ?? ""); }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string RequestHeaders
        {
            // Passes "[]", an empty array, as the text for an unset key; the value is returned as
            // a string without parsing.
            get { return Settings.GetValue("RequestHeaders", "", "[]", typeName: "requestHeaders"); }
            set { Settings.SetValue("RequestHeaders", value ?? ""); }
        }
    }
}
