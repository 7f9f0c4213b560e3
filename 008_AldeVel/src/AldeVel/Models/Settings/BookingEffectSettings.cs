/*
 * Typed view over a BaseSettings dictionary for rendering booking effects. Each getter reads its
 * key with an empty category, so the key is the bare property name, and adds the default if the
 * key is missing; setters write the value as text. The constructor creates the store and then
 * calls SetAllDefault, which reads every public property of the runtime type so that each key
 * exists. Derived constructors run after that and set their own BookingEffect, so the most derived
 * value is the one stored.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
    public class BookingEffectSettings : TypedSettings
    {
        public BookingEffectSettings()
        {
            // Must be assigned before SetAllDefault, because every getter it triggers goes through
            // Settings.
            Settings = new BaseSettings();

            // Force Defaults for all

            SetAllDefault();
        }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public int Width
        {
            get
            {
                int width = 1280;

                // TryParse leaves width at 0 on unreadable text, so "abc" ends as 0 and the next
                // check turns it into 1280; a stored "-5" is replaced the same way.
                int.TryParse(Settings.GetValue("Width", "", 1280 + ""), out width);

                if (width <= 0)
                {
                    width = 1280;
                }

                return width;
            }

            set { Settings.SetValue("Width", value + ""); }
        }


        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public int Height
        {
            get
            {
                int height = 720;

                int.TryParse(Settings.GetValue("Height", "", 720 + ""), out height);

                if (height <= 0)
                {
                    height = 720;
                }

                return height;
            }

            set { Settings.SetValue("Height", value + ""); }
        }

        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public int Fps
        {
            get
            {
                int fps = 30;

                int.TryParse(Settings.GetValue("Fps", "", 30 + ""), out fps);

                if (fps <= 0)
                {
                    fps = 30;
                }

                return fps;
            }

            set { Settings.SetValue("Fps", value + ""); }
        }

        /// <summary>
        /// Determines if layout is portrait or landscape
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsPortrait
        {
            // bool.Parse accepts only true or false in any letter case and throws on other text,
            // such as "1".
            get { return bool.Parse(Settings.GetValue("IsPortrait", "", false + "")); }
            set { Settings.SetValue("IsPortrait", value + ""); }
        }

        /// <summary>
        /// Determines how animation between channel changes is done
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public BookingEffects BookingEffect
        {

            get
            {
                try
                {
                    var valueString = Settings.GetValue("BookingEffect", "", BookingEffects.None + "");
                    // Enum.Parse accepts both the name written as the default ("None") and the
                    // numeric text the setter writes; text that matches neither throws, and the
                    // catch returns None.
                    var valueObject = Enum.Parse(typeof(BookingEffects), valueString);
                    var value = (BookingEffects)valueObject;

                    return value;
                }
                catch
                {
                    return BookingEffects.None;
                }
            }

            set { Settings.SetValue("BookingEffect", ((int)value) + ""); } // Server uses int format not string format
        }

        /// <summary>
        /// Determines which bitrate to use in renderering (higher means better quality but also takes more space).
        /// It's recommended that you at leas use a bitrate equal to: (max_width * max_height * fps / 35)
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public string Bitrate
        {
            get { return Settings.GetValue("Bitrate", "", "800kb"); }
            set { Settings.SetValue("Bitrate", value); }
        }
    }

    public class ClipEffectSettings : BookingEffectSettings
    {
        public ClipEffectSettings()
            : base()
        {
            // Runs after the base constructor's SetAllDefault, overwriting the default None with
            // Clip.
            BookingEffect = BookingEffects.Clip;
        }
    }

    [DataContract]
    public class FadeEffectSettings : BookingEffectSettings
    {
        public FadeEffectSettings()
            : base()
        {
            // The base constructor has already stored defaults, including FadeLoop and
            // TransitionTime, because SetAllDefault reflects over this derived type.
            BookingEffect = BookingEffects.Fade;
        }

        /// <summary>
        /// Determines if the fade operation should loop
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public bool FadeLoop
        {
            get { return bool.Parse(Settings.GetValue("FadeLoop", "", true + "")); }
            set { Settings.SetValue("FadeLoop", value + ""); }
        }


        /// <summary>
        /// Determines how fast (in seconds) the fade-in/fade-out should work
        /// </summary>
        [IgnoreDataMember]
        [Newtonsoft.Json.JsonIgnore]
        public float TransitionTime
        {
            get
            {
                float time = 0.6f;
                // The default is written with the invariant culture as "0.6". Commas become dots,
                // so "0,5" reads as 0.5, and unreadable text leaves time at 0.
                float.TryParse(Settings.GetValue("TransitionTime", "", time.ToString(CultureInfo.InvariantCulture)).Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out time);

                // Raises any value at or below 0.1, including the 0 from a failed parse, to 0.1
                // seconds.
                if (time <= 0.1)
                {
                    time = 0.1f;
                }

                return time;
            }
            // value + "" formats with the current culture, which may write a comma decimal such as
            // "0,5"; the getter's Replace reads that back.
            set { Settings.SetValue("TransitionTime", value + ""); }
        }
    }

    public class NoEffectSettings : BookingEffectSettings
    {
        public NoEffectSettings()
            : base()
        {
            BookingEffect = BookingEffects.None;
        }
    }

    public class PanEffectSettings : FadeEffectSettings
    {
        public PanEffectSettings()
            : base()
        {
            BookingEffect = BookingEffects.Pan;
        }
    }

    public class PanZoomInEffectSettings : PanEffectSettings
    {
        public PanZoomInEffectSettings()
            : base()
        {
            // Constructors run base first, so the chain stores Fade, then Pan, then PanZoomIn, and
            // PanZoomIn remains.
            BookingEffect = BookingEffects.PanZoomIn;
        }
    }

    public class PanZoomOutEffectSettings : PanEffectSettings
    {
        public PanZoomOutEffectSettings()
            : base()
        {
            BookingEffect = BookingEffects.PanZoomOut;
        }
    }
}
