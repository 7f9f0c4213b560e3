/*
 * Typed accessors for a channel booking element's MergeType and DurationType, both kept as enum
 * names in the settings store. Each getter falls back to Standard whenever the stored text is not
 * a defined member name.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace AldeVel.Models.Settings
{
   public class ChannelMediaBookingElementSettings : MediaBookingElementSettings
   {
      /// <summary>
      /// The getter reads the value with Standard as the fallback argument. It calls Enum.Parse
      /// only when Enum.IsDefined accepts the name, which is case-sensitive, so an unknown value
      /// such as "Foo" returns Standard rather than throwing. The setter stores the enum name.
      /// </summary>
      [JsonIgnore, IgnoreDataMember]
      public MergeType MergeType
      {
         get
         {
             if (System.Enum.IsDefined(typeof(MergeType), Settings.GetValue("MergeType", null, MergeType.Standard.ToString(), "MergeType")))
                return (MergeType)System.Enum.Parse(typeof(MergeType), Settings.GetValue("MergeType"));
            return MergeType.Standard;
         }
         set { Settings.SetValue("MergeType", value.ToString()); }
      }

      [JsonIgnore, IgnoreDataMember]
      public DurationType DurationType
      {
         get
         {
             if (System.Enum.IsDefined(typeof(DurationType), Settings.GetValue("DurationType", null, DurationType.Standard.ToString(), "DurationType")))
                return (DurationType)System.Enum.Parse(typeof(DurationType), Settings.GetValue("DurationType"));
            return DurationType.Standard;
         }
         set { Settings.SetValue("DurationType", value.ToString()); }
      }
   }
}
