/*
 * Abstract resource shared by player, site and user profiles, holding a default flag, a settings
 * bag and the resource type it applies to.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models.Profiles
{
    public abstract class BaseProfile : Resource
    {
        public bool IsDefault { get; set; }
        public BaseSettings Settings {get;set;}
        public ResourceTypes ItemType { get; set; }

        public BaseProfile() : base() {
            
        }

        /// <summary>
        /// Sets every shared field, including the inherited Id, Name and Description.
        /// </summary>
        public BaseProfile(int id, string name, string description, ResourceTypes itemType, bool isDefault, BaseSettings settings)
        {
            Id = id;
            Name = name;
            Description = description;
            IsDefault = isDefault;
            ItemType = itemType;
            Settings = settings;
        }
    }
}
