/*
 * Base for media element settings. It builds a fresh store, runs SetAllDefault so every getter of
 * the concrete subclass inserts its default, and adds a full-screen flag.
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
    public class MediaBookingElementSettings : TypedSettings
    {

        public MediaBookingElementSettings()
        {
            Settings = new BaseSettings();
            SetAllDefault();
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool FullScreen
        {
            get
            {
                // Text that Boolean.Parse rejects reads as false instead of throwing.
                try
                {
                    return Boolean.Parse(Settings.GetValue("FullScreen", "", false.ToString(), "bool"));
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                Settings.SetValue("FullScreen", value.ToString(), "", "bool");
            }
        }

    }

}
