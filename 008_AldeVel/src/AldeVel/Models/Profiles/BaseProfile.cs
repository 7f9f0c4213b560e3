/*
 * Abstract base for profiles: a resource with a default flag, a settings object and a resource
 * type. The full constructor fills the inherited id, name and description as well as these three.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models.Profiles
{
    public abstract class BaseProfile : Resource
    {
        public bool IsDefault { get; set; }

        public AldeVel.Models.Settings.BaseSettings Settings { get; set; }

        public ResourceTypes ItemType { get; set; }

        public BaseProfile()
        {
        }

        public BaseProfile(int id, string name, string description, ResourceTypes itemType, bool isDefault, AldeVel.Models.Settings.BaseSettings settings)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.IsDefault = isDefault;
            this.ItemType = itemType;
            this.Settings = settings;
        }
    }
}
