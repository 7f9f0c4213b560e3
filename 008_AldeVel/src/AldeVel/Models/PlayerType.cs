/*
 * Plain record of a player type's name, module, type code and license type, with no logic.
 */
using System;

namespace AldeVel.Models
{
    public class PlayerType :Base.Entity
    {
        public string Name { get; set; }

        public string Module { get; set; }

        public string TypeCode { get; set; }
        
        public string LicenseType { get; set; }


      public PlayerType() : base() { }
    }
}
