/*
 * Stores a permission type as a string; the enum constructors convert with ToString, so a
 * PermissionTypes value becomes its member name, while the string constructor accepts any text.
 */
using AldeVel.Models.Base;
using System.Xml.Serialization;

namespace AldeVel.Models {
    public class Permission : Entity {
        public string PermissionType { get; set; }

        public Permission() {}

        public Permission(int id) {
            Id = id;
        }

        public Permission(PermissionTypes type) {
            PermissionType = type.ToString();
        }

        public Permission(string type)
        {
            PermissionType = type;
        }

        public Permission(int id, PermissionTypes type) {
            Id = id;
            PermissionType = type.ToString();
        }
    }
}
