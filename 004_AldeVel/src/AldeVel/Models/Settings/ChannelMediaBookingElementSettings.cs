/*
 * Media element settings that add a merge mode and a duration mode. Each is stored as its enum
 * name and falls back to Standard when the stored text is not a defined name.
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
    public class ChannelMediaBookingElementSettings : MediaBookingElementSettings
    {

        [IgnoreDataMember]
        [JsonIgnore]
        public MergeType MergeType
        {
            get
            {
                // The first read inserts "Standard" with the type tag "MergeType" if the key is
                // missing. Enum.IsDefined on a string matches names only and by exact case, so "1"
                // or "standard" fall back to Standard.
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
                // Writes the name. No type is given, so the type tag keeps the value set when the
                // entry was created.
                Settings.SetValue("MergeType", value.ToString());
            }
        }

        [IgnoreDataMember]
        [JsonIgnore]
        public DurationType DurationType
        {
            get
            {
                if (Enum.IsDefined(typeof(DurationType), Settings.GetValue("DurationType", "", DurationType.Standard.ToString(), "DurationType")))
                {
                    return (DurationType)Enum.Parse(typeof(DurationType), Settings.GetValue("DurationType"));
                }
                else
                {
                    return AldeVel.Models.Settings.DurationType.Standard;
                }
            }
            set
            {
                Settings.SetValue("DurationType", value.ToString());
            }
        }

    }
}
