/*
 * Profile that groups players; the parameterless constructor starts with an empty list.
 */
using AldeVel.Models.Settings;
using System.Collections.Generic;

namespace AldeVel.Models.Profiles
{
    public class PlayerProfile : BaseProfile
    {
        public List<Player> Players { get; set; }

        public PlayerProfile()
        {
            Players = new List<Player>();
        }

        /// <summary>
        /// The given list is stored as the same reference, so a null argument leaves Players null.
        /// </summary>
        public PlayerProfile(int id, string name, string Description, Base.ResourceTypes ItemType, List<Player> Players, bool Default, BaseSettings settings) : base(id, name, Description, ItemType, Default, settings)
        {
            this.Players = Players;

        }
    }
}
