/*
 * Data contract carrying an identifier, a list of SmartSettings and an optional overwrite flag.
 * DataContractSerializer rejects input that lacks either of the first two.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;

namespace AldeVel.Models.Settings
{
    [DataContract]
    public class SettingsDTO
    {
        [DataMember(Order = 1, IsRequired = true)]
        public string Identifier { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        public List<SmartSettings> Settings { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        public bool Overwrite { get; set; }

        public SettingsDTO()
        {
        }
    }

}
