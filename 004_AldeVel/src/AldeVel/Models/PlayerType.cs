/*
 * Entity naming a player kind with its module, type code and licence type as plain strings.
 */
using Newtonsoft.Json;
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class PlayerType : Entity
    {
        public string Name { get; set; }

        public string Module { get; set; }

        public string TypeCode { get; set; }

        public string LicenseType { get; set; }

        public PlayerType()
        {

        }
    }
}
