/*
 * Permission entity holding its type as a string. Constructors taking the PermissionTypes enum
 * store its ToString text, so a defined value is kept as its name; the string constructor stores
 * any text as given.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    /// <summary>
    /// contracts/test
    /// </summary> 
    public class Permission : Entity // permissions_AdministratorPermissions
    {
        public string PermissionType { get; set; }

        public Permission()
        {
        }

        public Permission(int id)
        {
            Id = id;
        }

        public Permission(PermissionTypes type)
        {
            this.PermissionType = type.ToString();
        }

        public Permission(string type)
        {
            this.PermissionType = type;
        }

        public Permission(int id, PermissionTypes type)
        {
            Id = id;
            PermissionType = type.ToString();
        }
    }
}
