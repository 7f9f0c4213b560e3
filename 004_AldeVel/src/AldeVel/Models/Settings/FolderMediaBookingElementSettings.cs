/*
 * Media element settings for a folder source: merge and duration modes stored by name, a count and
 * two flags. Every setter writes these with an explicit type tag.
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
    public class FolderMediaBookingElementSettings : MediaBookingElementSettings
    {

        /// <summary>
        /// Runs after the base constructor's SetAllDefault has already inserted each getter's
        /// default. These assignments rewrite the same values and tags through the setters and mark
        /// the store dirty.
        /// </summary>
        public FolderMediaBookingElementSettings()
        {
            MergeType = MergeType.Standard;
            DurationType = DurationType.Auto;
            Take = 0;
            Alternate = false;
            SubFolders = false;
        }
        [IgnoreDataMember]
        [JsonIgnore]
        public MergeType MergeType
        {
            get
            {
                if (Enum.IsDefined(typeof(MergeType), Settings.GetValue("MergeType", "", MergeType.Standard.ToString(), "MergeType")))
                {
                    return (MergeType)Enum.Parse(typeof(MergeType), Settings.GetValue("MergeType"));
                }
                else
                {
                    return AldeVel.Models.Settings.MergeType.Standard;
                }
            }
            set
            {
                Settings.SetValue("MergeType", value.ToString(), "", "MergeType");
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public DurationType DurationType
        {
            get
            {
                // The default here is Auto, unlike ChannelMediaBookingElementSettings. Only exact
                // enum names are accepted, so numeric or differently cased text reads as Auto.
                if (Enum.IsDefined(typeof(DurationType), Settings.GetValue("DurationType", "", DurationType.Auto.ToString(), "DurationType")))
                {
                    return (DurationType)Enum.Parse(typeof(DurationType), Settings.GetValue("DurationType"));
                }
                else
                {
                    return AldeVel.Models.Settings.DurationType.Auto;
                }
            }
            set
            {
                Settings.SetValue("DurationType", value.ToString(), "", "DurationType");
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public int Take
        {
            get
            {
                // Int32.Parse has no fallback, so non-integer stored text makes this getter throw;
                // SetAllDefault ignores that, but other callers do not.
                return Int32.Parse(Settings.GetValue("Take", "", "0", "int"));
            }
            set
            {
                Settings.SetValue("Take", value.ToString(), "", "int");
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool Alternate
        {
            get
            {
                // Reads back the "True" or "False" text that bool.ToString writes, in any casing.
                return Boolean.Parse(Settings.GetValue("Alternate", "", false.ToString(), "bool"));
            }
            set
            {
                Settings.SetValue("Alternate", value.ToString(), "", "bool");
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public bool SubFolders
        {
            get
            {
                return Boolean.Parse(Settings.GetValue("SubFolders", "", false.ToString(), "bool"));
            }
            set
            {
                Settings.SetValue("SubFolders", value.ToString(), "", "bool");
            }
        }


    }

}
