/*
 * Settings wrappers that expose typed properties over a shared BaseSettings store. TypedSettings
 * holds the store and passes defaulting and file saving to it. Each
 * MediaBookingElementSettings-derived class creates the store in its inherited constructor and
 * calls SetAllDefault, whose reflection over the runtime type runs every getter so that missing
 * keys are added with their defaults. Most getters parse the stored text and fall back to a
 * default on failure, while RenderAsVideo and Mute call bool.Parse without a guard.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    public abstract class TypedSettings
    {
        public BaseSettings Settings { get; set; }

        /// <summary>
        /// Passes this, so BaseSettings reflects over the runtime type's properties; Settings must
        /// already be assigned, or this throws a NullReferenceException.
        /// </summary>
        public virtual void SetAllDefault()
        {
            Settings.SetAllDefault(this);
        }

        /// <summary>
        /// Writes the whole dictionary as indented UTF-8 JSON, bypassing the cached Data text.
        /// </summary>
        public virtual void SaveToFile(FileInfo _configFile)
        {
            Settings.ToFile(_configFile);
        }
    }

    public class MediaBookingElementSettings : TypedSettings
    {
        public MediaBookingElementSettings()
        {
            Settings = new BaseSettings();

            // Force Defaults for all

            SetAllDefault();
        }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public bool FullScreen
        {
            get
            {
                bool isFullscreen;

                try
                {
                    // An empty category keeps the key as plain "FullScreen", and the "bool" type
                    // is recorded only when the getter creates the entry. Unparsable text yields
                    // false.
                    isFullscreen = bool.Parse(Settings.GetValue("FullScreen", "", false.ToString(), "bool"));
                }
                catch (Exception)
                {
                    isFullscreen = false;
                }

                return isFullscreen;
            }

            set { Settings.SetValue("FullScreen", value.ToString(), "", "bool"); }
        }
    }

    public class FolderMediaBookingElementSettings : MediaBookingElementSettings
    {

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public MergeType MergeType
        {
            get
            {
                // A null category is treated like an empty one, so the key is just "MergeType".
                // IsDefined on a string matches names exactly and case-sensitively, so "standard"
                // or "1" falls back to Standard.
                if (Enum.IsDefined(typeof(MergeType), Settings.GetValue("MergeType", null, MergeType.Standard.ToString(), "MergeType")))
                {
                    // The one-argument GetValue uses CategoryName, which is empty for a plain
                    // BaseSettings, so it reads the same key.
                    return (MergeType)Enum.Parse(typeof(MergeType), Settings.GetValue("MergeType"));
                }
                return MergeType.Standard;
            }
            set
            {
                // A key that already exists keeps its recorded type ("MergeType" after
                // construction); a new one would be typed "string".
                Settings.SetValue("MergeType", value.ToString());
            }
        }

        /// <summary>
        /// Determines how duration for video and image is calculated
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public DurationType DurationType
        {

            get
            {
                if (Enum.IsDefined(typeof(DurationType), Settings.GetValue("DurationType", null, DurationType.Auto.ToString(), "DurationType")))
                {
                    return (DurationType)Enum.Parse(typeof(DurationType), Settings.GetValue("DurationType"));
                }
                return DurationType.Auto;
            }
            set
            {
                Settings.SetValue("DurationType", value.ToString());
            }
        }
    }

    public class FlashMediaBookingElementSettings : MediaBookingElementSettings
    {

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                TimeSpan timeSpan;

                try
                {
                    // The default text is "00:30:00", and unparsable text also yields 30 minutes.
                    timeSpan = TimeSpan.Parse(Settings.GetValue("RefreshInterval", "", new TimeSpan(0, 30, 0).ToString(), "timespan"));
                }
                catch (Exception)
                {
                    timeSpan = new TimeSpan(0, 30, 0);
                }

                return timeSpan;
            }

            set { Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan"); }
        }

        [Newtonsoft.Json.JsonIgnore]
        [IgnoreDataMember]
        public PlaybackModes PlaybackMode
        {
            get
            {
                try
                {
                    var playbackMode = 0;
                    // The setter writes the enum name, and int.TryParse catches numeric text
                    // first: "2" becomes (PlaybackModes)2, while "Auto" goes through Enum.Parse.
                    // Anything else throws into the catch and yields Auto.
                    var enumValue = Settings.GetValue("PlaybackMode", "", PlaybackModes.Auto + "", "playbackmode");

                    // Since values were at some point stored as ints, we need to make sure these
                    // are handled correctly
                    if (!int.TryParse(enumValue, out playbackMode))
                    {
                        playbackMode = (int)Enum.Parse(typeof(PlaybackModes), enumValue);
                    }

                    return (PlaybackModes)playbackMode;
                }
                catch
                {
                    return PlaybackModes.Auto;
                }
            }
            set
            {
                Settings.SetValue("PlaybackMode", value + "", "", "playbackmode");
            }
        }
    }

    public class PowerPointMediaBookingElementSettings : MediaBookingElementSettings
    {

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public bool RenderAsVideo
        {
            get
            {
                // Unguarded: text other than true or false throws FormatException to the caller,
                // while during construction SetAllDefault swallows it.
                return bool.Parse(Settings.GetValue("RenderAsVideo", "", false.ToString(), "bool"));

            }
            set { Settings.SetValue("RenderAsVideo", value.ToString(), "", "bool"); }
        }
    }

    public class VideoMediaBookingElementSettings : MediaBookingElementSettings
    {

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public bool Mute
        {
            get
            {
                // Same parsing as RenderAsVideo, defaulting to False.
                return bool.Parse(Settings.GetValue("Mute", "", false.ToString(), "bool"));

            }
            set { Settings.SetValue("Mute", value.ToString(), "", "bool"); }
        }
    }
}
