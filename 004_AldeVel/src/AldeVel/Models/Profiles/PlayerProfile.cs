/*
 * Profile that applies to a list of players; both constructors leave Players set.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Profiles
{
    public class PlayerProfile : BaseProfile
    {
        public List<Player> Players { get; set; }

        public PlayerProfile()
            : base()
        {
            Players = new List<Player>();
        }

        /// <summary>
        /// Parameters keep capitalised names such as Players and Default, which shadow the
        /// properties of the same name.
        /// </summary>
        public PlayerProfile(int id, string name, string Description, ResourceTypes ItemType,
            List<Player> Players, bool Default, BaseSettings settings)
            : base(id, name, Description, ItemType, Default, settings) {
            // The this prefix is needed because the Players parameter hides the Players property.
            this.Players = Players;
        }
    }
}
