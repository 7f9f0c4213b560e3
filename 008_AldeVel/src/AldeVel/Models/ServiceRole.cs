/*
 * Service role resource: an active flag, a role type and a settings object; the full constructor
 * sets these together with the inherited id and name.
 */
using AldeVel.Models.Base;
using AldeVel.Models.Settings;

namespace AldeVel.Models
{
    /// <summary>
    /// contracts/test
    /// </summary> 
    public class ServiceRole : Resource
    {
        public bool IsActive { get; set; }

        public ServerRoleType RoleType { get; set; }

        public BaseSettings Settings { get; set; }

        public ServiceRole()
        {
        }

        public ServiceRole(int id, string name, bool isActive, ServerRoleType roleType, BaseSettings settings)
        {
            this.Id = id;
            this.Name = name;
            this.IsActive = isActive;
            this.RoleType = roleType;
            this.Settings = settings;
        }
    }
}
