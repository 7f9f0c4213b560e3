/*
 * Typed settings for a screen layout theme: header text, footer text and applied CSS, each a plain
 * string with an empty default. The constructor runs SetAllDefault, so a new instance already
 * holds all three keys with "" values.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using AldeVel.Models.Settings;
using Newtonsoft.Json;

namespace AldeVel.Models.Settings
{
    public class ScreenLayoutThemeSettings  : TypedSettings
    {
        public ScreenLayoutThemeSettings()
        {
            Settings = new BaseSettings();
            SetAllDefault();
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string RegScreenHeaderText
        {
            get
            {
                return Settings.GetValue("RegScreenHeaderText", "", "", "string");
            }
            set
            {
                // Passes the "string" tag explicitly, so the entry's type is reset to "string"
                // even if an earlier entry carried another tag.
                Settings.SetValue("RegScreenHeaderText", value, "", "string");
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string RegScreenFooterText
        {
            get
            {
                return Settings.GetValue("RegScreenFooterText", "", "", "string");
            }
            set
            {
                Settings.SetValue("RegScreenFooterText", value, "", "string");
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public string AppliedCss
        {
            get
            {
                return Settings.GetValue("AppliedCss", "", "", "string");
            }
            set
            {
                Settings.SetValue("AppliedCss", value, "", "string");
            }
        }

    }

}
