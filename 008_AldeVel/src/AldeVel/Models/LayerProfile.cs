/*
 * Holds a layer profile on top of the Entity base: a name, a profile type and a master flag. The
 * constructors set nothing, only the Id, or all four values.
 */
namespace AldeVel.Models
{
    public class LayerProfile : Base.Entity
    {
        public string Name { get; set; }

        public bool IsMaster { get; set; }

        public LayerProfileTypes ProfileType { get; set; }
        
        public LayerProfile()
            : base()
        {
        }

        public LayerProfile(int id)
            : base()
        {
            this.Id = id;
        }

        public LayerProfile(int id, string name, LayerProfileTypes profileType, bool isMaster)
            : base()
        {
            this.Id = id;
            this.Name = name;
            this.ProfileType = profileType;
            this.IsMaster = isMaster;
        }
    }
}
