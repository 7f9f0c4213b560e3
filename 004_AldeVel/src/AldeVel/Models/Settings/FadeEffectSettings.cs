/*
 * Booking-effect settings for a fade. They add a loop flag that defaults to true and a transition
 * time with a floor of 0.1.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using AldeVel.Models.Settings;
using System.Globalization;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    [DataContract]
    public class FadeEffectSettings : BookingEffectSettings
    {

        public FadeEffectSettings()
        {
            BookingEffect = AldeVel.Models.Settings.BookingEffects.Fade;
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool FadeLoop
        {
            get
            {
                return Boolean.Parse(Settings.GetValue("FadeLoop", "", true.ToString()));
            }
            set
            {
                Settings.SetValue("FadeLoop", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public float TransitionTime
        {
            get
            {
                float ttm = 0.6f;
                // Commas become dots, so text written under a comma-decimal culture, such as
                // "0,6", still parses as 0.6 against the invariant culture. Unparsable text leaves
                // 0, which the floor below raises to 0.1, as it also does for "0.05".
                float.TryParse(Settings.GetValue("TransitionTime", "", ttm.ToString(CultureInfo.InvariantCulture)).Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out ttm);
                if (ttm <= 0.1)
                {
                    ttm = 0.1f;
                }
                return ttm;
            }
            set
            {
                Settings.SetValue("TransitionTime", value.ToString());
            }
        }

    }
}
