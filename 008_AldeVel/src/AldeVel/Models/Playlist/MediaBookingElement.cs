/*
 * One entry of a media booking: a media item shown for a Patchable duration, with optional
 * per-entry settings. FullScreen, Mute and RefreshInterval are views over named values in
 * Settings. Their getters fall back to a default when Settings is null or the stored text does not
 * parse. They are kept out of JSON and data-contract output, so only Settings carries them.
 */
using Newtonsoft.Json;
using AldeVel.Attributes;
using System;
using System.Runtime.Serialization;

namespace AldeVel.Models.Playlist
{
   public class MediaBookingElement : Base.Resource
   {
      [Patchable]
      public TimeSpan Duration { get; set; }

      [Changable]
      public Media Media { get; set; }

      public Settings.BaseSettings Settings { get; set; }

      public MediaBookingElement() : base() { }

      public MediaBookingElement(int id, Media mediaItem, TimeSpan duration, Settings.BaseSettings settings = null)
          : base()
      {
          Id = id;
          Media = mediaItem;
          Duration = duration;
          Settings = settings;
      }

      /// <summary>
      /// The getter returns false when Settings is null or the text is not a bool; bool.TryParse
      /// also sets false on failure. For example, "True" gives true and "yes" gives false. The
      /// setter stores the value as text with the type tag "bool".
      /// </summary>
      [JsonIgnore, IgnoreDataMember]
      public bool FullScreen
      {
          get
          {
              var b = false;
              if (this.Settings != null)
                  bool.TryParse(Settings.GetValue("FullScreen"), out b);
              return b;
          }
          set { Settings.SetValue("FullScreen", value.ToString(), "", "bool"); }
      }

      [JsonIgnore, IgnoreDataMember]
      public bool Mute
      {
          get
          {
              var b = false;
              if (this.Settings != null)
                  bool.TryParse(Settings.GetValue("Mute"), out b);
              return b;
          }
          set { Settings.SetValue("Mute", value.ToString(), "", "bool"); }
      }

      /// <summary>
      /// The getter yields TimeSpan.Zero when Settings is null or the text fails TimeSpan.TryParse.
      /// For example, "00:05:00" gives five minutes.
      /// </summary>
      [JsonIgnore, IgnoreDataMember]
      public TimeSpan RefreshInterval
      {
          get
          {
              var v = new TimeSpan();
              if (this.Settings != null) TimeSpan.TryParse(Settings.GetValue("RefreshInterval"), out v);
              return v;
          }
          set { Settings.SetValue("RefreshInterval", value.ToString(), "", "timespan"); }
      }
   }
}
