/*
 * One item in a media booking: a media reference, how long it plays, and a settings bag.
 * FullScreen, Mute and RefreshInterval are typed views over keys in Settings; they are left out of
 * JSON and data-contract serialization, so only Settings carries their values. When Settings is
 * null, all three read their defaults and writes to them are dropped.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using AldeVel.Attributes;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Playlist
{
    public class MediaBookingElement : Resource
    {
        [Patchable]
        public TimeSpan Duration { get; set; }

        [Changable]
        public Media Media { get; set; }

        public BaseSettings Settings { get; set; }

        public MediaBookingElement()
        {
        }

        /// <summary>
        /// Settings defaults to null, which makes the typed setters below do nothing until a
        /// settings object is supplied.
        /// </summary>
        public MediaBookingElement(int id, Media mediaItem, TimeSpan duration, BaseSettings settings = null)
        {
            Id = id;
            Media = mediaItem;
            Duration = duration;
            Settings = settings;
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool FullScreen
        {
            get
            {
                // Starts as false so a missing Settings object yields false.
                var fullScreen = false;
                if (Settings != null)
                {
                    // Boolean.TryParse sets the out value to false when parsing fails, so
                    // unreadable or absent text also reads as false.
                    Boolean.TryParse(Settings.GetValue("FullScreen"), out fullScreen);
                }

                return fullScreen;
            }
            set
            {
                // Writes are silently discarded when there is no settings object.
                if (Settings != null)
                {
                    // bool.ToString gives "True" or "False", which Boolean.TryParse reads back in
                    // the getter; the final argument "bool" is passed as the value's kind.
                    Settings.SetValue("FullScreen", value.ToString(), "", "bool");
                }
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool Mute
        {
            get
            {
                // Same pattern as FullScreen: false when Settings is null or the stored text does
                // not parse.
                var mute = false;
                if (Settings != null)
                {
                    Boolean.TryParse(Settings.GetValue("Mute"), out mute);
                }

                return mute;
            }
            set
            {
                if (Settings != null)
                {
                    Settings.SetValue("Mute", value.ToString(), "", "bool");
                }
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public TimeSpan RefreshInterval
        {
            get
            {
                // A new TimeSpan is zero, which is the result when Settings is null.
                var refresh = new TimeSpan();
                if (Settings != null)
                {
                    // TryParse also sets refresh to TimeSpan.Zero on failure, so bad text reads as
                    // zero rather than throwing.
                    TimeSpan.TryParse(Settings.GetValue("RefreshInterval"), out refresh) ;
                }
                return refresh;
            }
            set
            {
                if (Settings != null)
                {
                    // TimeSpan.ToString gives text such as "00:05:00" for five minutes, which
                    // TimeSpan.TryParse reads back as the same value.
                    Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan");
                }
            }
        }
    }
}
