/*
 * Typed view of a BaseSettings store for a booking effect's output: size, frame rate, orientation,
 * effect kind and bitrate, each kept as text under its bare name. The constructor creates a fresh
 * store and calls SetAllDefault, which runs every getter so each one inserts its default. Subclass
 * constructors then set BookingEffect to their own kind.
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
    public class BookingEffectSettings : TypedSettings
    {

        public BookingEffectSettings()
        {
            Settings = new BaseSettings();
            SetAllDefault();
        }



        [IgnoreDataMember]
        [JsonIgnore]
        public int Width
        {
            get
            {
                int w = 1280;
                // If the stored text does not parse, TryParse leaves w at 0 and the check below
                // returns 1280; "-5" and "0" also give 1280.
                Int32.TryParse(Settings.GetValue("Width", "", 1280.ToString()), out w);
                if (w <= 0)
                {
                    w = 1280;
                }
                return w;
            }
            set
            {
                Settings.SetValue("Width", value.ToString());
            }
        }


        [IgnoreDataMember]
        [JsonIgnore]
        public int Height
        {
            get
            {
                int h = 720;
                Int32.TryParse(Settings.GetValue("Height", "", 720.ToString()), out h);
                if (h <= 0)
                {
                    h = 720 ;
                }
                return h;
            }
            set
            {
                Settings.SetValue("Height", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int Fps
        {
            get
            {
                int fps = 30;
                Int32.TryParse(Settings.GetValue("Fps", "", 30.ToString()), out fps);
                if (fps <= 0)
                {
                    fps = 30;
                }
                return fps;
            }
            set
            {
                Settings.SetValue("Fps", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool IsPortrait
        {
            get
            {
                // bool.ToString writes "True" or "False", which Boolean.Parse reads back in any
                // casing; any other text makes it throw.
                return Boolean.Parse(Settings.GetValue("IsPortrait", "", false.ToString()));
            }
            set
            {
                Settings.SetValue("IsPortrait", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public BookingEffects BookingEffect
        {
            get
            {
                BookingEffects e;
                try
                {
                    e = (BookingEffects)Enum.Parse(typeof(BookingEffects), Settings.GetValue("BookingEffect", "", BookingEffects.None.ToString()));
                }
                catch
                {
                    e = BookingEffects.None;
                }
                return e;
            }
            set
            {
                // Stores the underlying integer as text, while the getter's default is the member
                // name "None". Enum.Parse accepts both forms, and any text it rejects reads as
                // None.
                Settings.SetValue("BookingEffect", ((int)value).ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string Bitrate
        {
            get
            {
                // No parsing: the stored text is returned as is.
                return Settings.GetValue("Bitrate", "", "800kb");
            }
            set
            {
                Settings.SetValue("Bitrate", value);
            }
        }


    }
}
