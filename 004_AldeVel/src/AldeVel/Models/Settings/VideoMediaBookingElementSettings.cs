/*
 * Video element setting holding a single Mute flag stored as text.
 */
using Newtonsoft.Json;
using AldeVel.Models.Feeds;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace AldeVel.Models.Settings
{
    public class VideoMediaBookingElementSettings : MediaBookingElementSettings
    {
        [IgnoreDataMember]
        [JsonIgnore]
        public bool Mute
        {
            get
            {
                // bool.Parse ignores case, so "true" and "True" both work; other text throws
                // because there is no catch here. The setter writes "True" or "False".
                return bool.Parse(Settings.GetValue("Mute", "", false.ToString(), typeName: "bool"));
            }
            set
            {
                Settings.SetValue("Mute", value.ToString(), typeName: "bool");
            }
        }
    }
}
