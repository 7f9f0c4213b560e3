/*
 * Names a layer profile, gives it a LayerProfileTypes value and marks whether it is the master;
 * Layer, ScreenLayer and ScreenLayoutLayer each point at one.
 */
using AldeVel.Models.Base;
using System.Xml.Serialization;

namespace AldeVel.Models {
    public class LayerProfile : Entity {
        public string Name { get; set; }
        public bool IsMaster { get; set; }
        public LayerProfileTypes ProfileType { get; set; }

        public LayerProfile() { }

        public LayerProfile(int id) {
            Id = id;
        }

        public LayerProfile(int id, string name, LayerProfileTypes profileType, bool isMaster)
        {
            Id = id;
            Name = name;
            ProfileType = profileType;
            IsMaster = isMaster;
        }
    }
}
