/*
 * Media element settings that add one flag, RenderAsVideo, stored as "True" or "False" with the
 * type tag "bool".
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
    public class PowerPointMediaBookingElementSettings : MediaBookingElementSettings
    {

        /// <summary>
        /// Empty because the base constructor's SetAllDefault already calls the RenderAsVideo
        /// getter, which stores its false default.
        /// </summary>
        public PowerPointMediaBookingElementSettings()
        {
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool RenderAsVideo
        {
            get
            {
                return Boolean.Parse(Settings.GetValue("RenderAsVideo", "", false.ToString(), "bool"));
            }
            set
            {
                Settings.SetValue("RenderAsVideo", value.ToString(), "", "bool");
            }
        }

    }

}
